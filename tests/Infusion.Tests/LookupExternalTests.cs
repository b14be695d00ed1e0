/*
 * Drives the region list of the lookup setup through its add, edit and purge commands against the
 * in-memory store. Dialogs are answered by queued actions and results. Each test seeds or empties
 * the lookup table, builds the screen from the cached lookups, runs a command, and then checks
 * both the stored rows and the screen's own list.
 */
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    public class ManageLookupExternalTests : TestSession
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an empty lookup
        /// table.
        /// </summary>
        public ManageLookupExternalTests()
        {
            // These tests build the lists they read: the company's start lists go first.
            Server.Store.Table<DOLookupExternal>().Clear();
        }

        /// <summary>Builds the list as the setup screens do (the customer setup's regions, for one).</summary>
        private ManageLookupExternalViewModel Regions()
        {
            var vm = new ManageLookupExternalViewModel();
            // The tests that seed rows do so before calling Regions, so those rows are already in
            // the store when the list is read here.
            vm.Lookups = new ObservableCollectionWrapper<DOLookupExternal>(Session.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerRegion, false));
            vm.DisplayName = "Regions";
            vm.LookupCollectionType = LookupExternal.CustomerRegion;
            return vm;
        }

        private static void Enter(string description)
        {
            // The queued action receives the add/edit dialog's view model, sets its description
            // and presses OK, so the command runs as if the text had been typed; each Run below
            // follows its own Enter.
            Visualizer.Actions.Enqueue(d =>
            {
                var dialog = (AddEditLookupExternalViewModel)d;
                dialog.Description.DataValue = description;
                dialog.OKCommand.Execute(null);
            });
        }

        [Fact]
        public void Add_SavesTheEntryInItsListAfterTheLast()
        {
            var vm = Regions();
            Enter("North");
            Run(vm, vm.AddLookupCommand);
            Enter("South");
            Run(vm, vm.AddLookupCommand);

            var saved = Server.Store.Table<DOLookupExternal>();
            // Both rows are expected in insertion order with sequences 2 and 4: the first entry on
            // the empty list gets 2, and the next gets 2 more than the last.
            Assert.Equal(new[] { "North:2", "South:4" }, saved.Select(l => l.Description + ":" + l.Sequence));
            Assert.All(saved, l => Assert.Equal(LookupExternal.CustomerRegion, l.Collection));
            Assert.True(vm.ChangesMade);
            Assert.Equal(2, vm.Lookups.Count);
        }

        [Fact]
        public void Add_RefusesADescriptionTheListHas()
        {
            var vm = Regions();
            Enter("North");
            Run(vm, vm.AddLookupCommand);
            Enter("North");
            // The second add is refused, and false is queued as that dialog's result, so the
            // command ends without a second row being saved.
            Visualizer.Results.Enqueue(false);
            Run(vm, vm.AddLookupCommand);

            Assert.Equal("An item already exists with the entered description and cannot be saved.", MessageBox.Shown.Last());
            Assert.Single(Server.Store.Table<DOLookupExternal>());
        }

        [Fact]
        public void Edit_SavesTheChangedEntryInPlace()
        {
            Server.Store.Table<DOLookupExternal>().Add(new DOLookupExternal { LookupID = 1, Collection = LookupExternal.CustomerRegion, Code = "", Description = "North", IsActive = true });
            var vm = Regions();
            vm.SelectedLookup = vm.Lookups.Single();
            Enter("North Island");
            Run(vm, vm.EditLookupCommand);

            Assert.Equal("North Island", Server.Store.Table<DOLookupExternal>().Single().Description);
            Assert.Equal("North Island", vm.SelectedLookup.Description);
        }

        [Fact]
        public void Purge_AfterAYes_MarksTheEntryDeleted_ASystemEntryStays()
        {
            var table = Server.Store.Table<DOLookupExternal>();
            table.Add(new DOLookupExternal { LookupID = 1, Collection = LookupExternal.CustomerRegion, Code = "", Description = "North", IsActive = true });
            var vm = Regions();
            vm.SelectedLookup = vm.Lookups.Single();

            // The first purge is answered No and must leave the row; the second has no answer
            // queued and must mark it deleted.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.PurgeLookupCommand);
            Assert.False(table.Single().IsDeleted);

            Run(vm, vm.PurgeLookupCommand);
            Assert.True(table.Single().IsDeleted);
            Assert.Empty(vm.Lookups);

            // A system entry must not be purgeable; CanExecute is checked directly, so no prompt
            // is involved.
            vm.SelectedLookup = new DOLookupExternal { Description = "Overseas", IsSystem = true };
            Assert.False(vm.PurgeLookupCommand.CanExecute(null));
        }
    }
}
