/*
 * Round-trips data through CommonFunctions against the test session's server: a file is sent and
 * fetched back, a data object larger than one transfer chunk is stored and read, and resources are
 * saved for an entity. The tests also check the updater address scheme, the messages CheckAllValid
 * collects and how UpdateListsLive brings one list into line with another. Every call gets its
 * client helper through the Client property. Results are read from the session's server store or
 * message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cinch;
using Infusion.DataObjects;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    public class CommonFunctionsTests : TestSession
    {
        /// <summary>
        /// Each read makes a new EnterDateViewModel and hands back its current client helper.
        /// </summary>
        private Infusion.BFClient.IClientHelper Client
        {
            get { return new EnterDateViewModel().CurrentClientHelper; }
        }

        [Fact]
        public void AFileSentToTheServerComesBackTheSame()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(source, "Infusion backup");

            string serverFile = CommonFunctions.CreateServerFileFromSource(source, Client);
            Assert.Equal("OK", CommonFunctions.CreateClientFileFromSourceStream(Client, MessageBox, target, serverFile, true));

            Assert.Equal("Infusion backup", File.ReadAllText(target));
            // With no server file named, the download returns NOSOURCE instead of OK.
            Assert.Equal("NOSOURCE", CommonFunctions.CreateClientFileFromSourceStream(Client, MessageBox, target, null, true));
        }

        [Fact]
        public void AnObjectLongerThanAChunk_ComesBackWhole()
        {
            // 1,500,000 bytes cycling through 0 to 250 (i % 251); they must come back equal byte
            // for byte.
            var data = new byte[1500000];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i % 251);
            string file = CommonFunctions.SaveDataObjectToFileOnServer(new DOResource { Description = "big", OriginalData = data }, Client);

            var back = (DOResource)CommonFunctions.GetDataObjectFromFileOnServer(typeof(DOResource), file, Client);

            Assert.Equal("big", back.Description);
            Assert.Equal(data, back.OriginalData);
        }

        [Fact]
        public void SaveResources_StoresNewOnesForTheEntity_AndNeedsAnEntity()
        {
            // One resource is new (ID 0) and the other already has ID 7; only the new one is
            // stored, tagged with entity 12.
            var resources = new List<DOResource> { new DOResource(), new DOResource { ResourceID = 7 } };

            CommonFunctions.SaveResources(resources, 12, Client, false);

            var saved = Server.Store.Table<DOResource>().Single();
            Assert.Equal(12, saved.EntityID);
            // Entity ID 0 is refused with an exception.
            Assert.Throws<Exception>(() => CommonFunctions.SaveResources(resources, 0, Client, true));
        }

        [Fact]
        public void TheUpdaterFetchesItsPublicManifestsOverHttps()
        {
            Assert.StartsWith("https://", CommonFunctions.GetAutoUpdaterUrl("Infusion.exe", true));
            Assert.StartsWith("https://", CommonFunctions.GetAutoUpdaterUrl("Infusion.exe", false));
        }

        [Fact]
        public void CheckAllValid_ListsEachBrokenRule()
        {
            var vm = new EnterDateViewModel();
            var sb = new StringBuilder();

            // The empty date fails, and its one rule message lands in the builder passed by ref.
            Assert.False(CommonFunctions.CheckAllValid(new DataWrapperBase[] { vm.Value }, ref sb));
            Assert.Equal("Date cannot be empty.", sb.ToString().Trim());

            vm.Value.DataValue = DateTime.Today;
            Assert.True(CommonFunctions.CheckAllValid(new DataWrapperBase[] { vm.Value }, ref sb));
        }

        [Fact]
        public void UpdateListsLive_MakesTheTargetEqualTheSource()
        {
            var target = new List<int> { 1, 2, 3 };
            // Worked: [1, 2, 3] with source [4] shrinks to [4], then grows to [5, 6] with the next
            // source.
            CommonFunctions.UpdateListsLive(target, new List<int> { 4 });
            Assert.Equal(new[] { 4 }, target);

            CommonFunctions.UpdateListsLive(target, new List<int> { 5, 6 });
            Assert.Equal(new[] { 5, 6 }, target);
        }
    }
}
