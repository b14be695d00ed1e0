/*
 * Drives the startup, password, server, licence and relogin screens through their commands. Each
 * test then checks what the user saw in the session's message box and visualizer, or what the
 * session's client allows afterwards. Screens talk through the Cinch Mediator, so a screen taken
 * from the container is unregistered at the end of its test. LoginStatusSink collects each login
 * status sent on that Mediator, in order.
 */
using System;
using System.Linq;
using Cinch;
using Infusion.BusinessUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class StartTests : TestSession
    {
        [Fact]
        public void Startup_ComesFromTheProgramsContainer_AndItsAboutOpensTheAboutScreen()
        {
            // Taken from the MEF container, as the program makes it.
            var vm = (StartupViewModel)MEFedMVVM.ViewModelLocator.ViewModelRepository.Instance.Resolver.Container.GetExportedValue<object>("StartupViewModel");

            Run(vm, vm.AboutCommand);

            // About opens exactly one window, the generic window, and it hosts
            // AboutStartupViewModel.
            Assert.Equal("Common.GenericWindow", Visualizer.Opened.Single().Key);
            Assert.IsType<AboutStartupViewModel>(Visualizer.Opened.Single().Value);
            // Left registered, it could outlive the collection and start its licence check on a later test's login.
            Mediator.Instance.Unregister(vm);
        }

        [Fact]
        public void ChangePassword_TheOldOneNoLongerLogsIn()
        {
            // Changes the logged-in user's own password to "secret".
            var vm = new PasswordChangeViewModel { User = Session.CurrentUserSession.User, Password = "secret" };
            vm.PasswordConfirm.DataValue = "secret";

            Assert.Equal(true, Run(vm, vm.ChangePasswordCommand));

            Assert.Equal("Password changed successfully.", MessageBox.Shown.Single());
            // Worked login: STAFF's old password "infusion" is now refused with a
            // SecurityException, while "secret" logs in.
            Assert.Throws<SecurityException>(() => Session.CurrentClientHelper.ClientSecurity.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "STAFF", "infusion"));
            Assert.NotNull(Session.CurrentClientHelper.ClientSecurity.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "STAFF", "secret"));
        }

        [Fact]
        public void ChangePassword_RefusesABlankOrUnconfirmedPassword()
        {
            var vm = new PasswordChangeViewModel { User = Session.CurrentUserSession.User, Password = "secret" };
            // The confirmation differs only by case, and that alone shuts the command.
            vm.PasswordConfirm.DataValue = "secreT";
            Assert.False(vm.ChangePasswordCommand.CanExecute(null));

            // A blank password that matches its confirmation passes CanExecute but is refused when
            // run.
            vm.Password = " ";
            vm.PasswordConfirm.DataValue = " ";
            Assert.Null(Run(vm, vm.ChangePasswordCommand));
            Assert.Equal("Blank passwords are NOT allowed", MessageBox.Shown.Single());
        }

        [Fact]
        public void AddServerDefinition_NeedsANameAndAPlainServerName()
        {
            var vm = new AddServerDefinitionViewModel();
            // Only the server name is set, so the check for both names fails first.
            vm.Server.Text2 = "localhost";
            Assert.Null(Run(vm, vm.AddCommand));
            Assert.Equal("Please ensure display name and server name are complete.", MessageBox.Shown.Last());

            vm.Server.Text = "Head office";
            vm.Server.Text2 = "http://headoffice";
            Assert.Null(Run(vm, vm.AddCommand));
            Assert.Equal("Server name cannot contain http://", MessageBox.Shown.Last());
        }

        [Fact]
        public void AddServerDefinition_AddsAServerThatAnswers_AndAsksForOneThatDoesNot()
        {
            var vm = new AddServerDefinitionViewModel();
            vm.Server.Text = "This machine";
            vm.Server.Text2 = "localhost";
            // localhost answers, so the server is added without any message.
            Assert.Equal(true, Run(vm, vm.AddCommand));
            Assert.Empty(MessageBox.Shown);

            vm.Server.Text2 = "headoffice";
            // headoffice gives the connection message; the queued No answers it, and the command
            // returns null.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Assert.Null(Run(vm, vm.AddCommand));
            Assert.StartsWith("Could not establish a connection", MessageBox.Shown.Single());
        }

        [Fact]
        public void ManageServers_SavesAnAddedServerToTheClientSettings()
        {
            var vm = new ManageServersViewModel();
            // Add appends a new row to SelectedServers, which the test then fills in.
            Run(vm, vm.AddCommand);
            var added = vm.SelectedServers.Last();
            added.Text = "Head office";
            added.Text2 = "headoffice";
            added.Text4 = "TCP";

            Assert.Equal(true, Run(vm, vm.SaveCommand));

            var saved = Session.CurrentClientHelper.GetConfigServices().Cast<Infusion.CommonUtilities.ConfigSections.ConfigService>();
            // The saved client settings hold the new entry with port 14742.
            Assert.Contains(saved, s => s.Name == "Head office" && s.Server == "headoffice" && s.Port == "14742");
        }

        [Fact]
        public void LicenceRegister_NeedsASixteenCharacterCode()
        {
            var vm = new LicenceRegisterViewModel();
            // Nine characters, dash included, so neither register command can run.
            vm.RegistrationCode.DataValue = "ABCD-1234";
            Assert.False(vm.RegisterCodeCommand.CanExecute(null));
            Assert.False(vm.RegisterFileCommand.CanExecute(null));

            // Sixteen characters open the code command.
            vm.RegistrationCode.DataValue = "ABCD1234EFGH5678";
            Assert.True(vm.RegisterCodeCommand.CanExecute(null));
        }

        [Fact]
        public void LicenceManagement_RefreshIsRefused_AndSaysSo()
        {
            var vm = new LicenceManagementViewModel();

            Run(vm, vm.LicenceRefreshCommand);

            Assert.Null(vm.CurrentLicence);
            Assert.Equal("No licence has been bought for this company.", MessageBox.Shown.Single());
        }

        [Fact]
        public void LicenceDemo_RegisterOpensTheLicenceScreen_AndClosesWithItsResult()
        {
            var vm = new LicenceDemoViewModel();
            // The licence screen's result is queued as false, and Register returns that same
            // result.
            Visualizer.Results.Enqueue(false);

            Assert.Equal(false, Run(vm, vm.RegisterCommand));
            Assert.IsType<LicenceExpiredViewModel>(Visualizer.Opened.Single().Value);
        }

        [Fact]
        public void Relogin_ClosesOnceTheUserIsBackIn()
        {
            var vm = new ReloginViewModel();
            bool? closedWith = null;
            vm.CloseRequest += (s, e) => closedWith = e.Result;

            // A true login status closes the relogin screen with true.
            Mediator.Instance.NotifyColleagues("Security.LoginStatus", true);

            Assert.Equal(true, closedWith);
        }
    }

    /// <summary>Hears the login status, as the startup and relogin screens do.</summary>
    public class LoginStatusSink
    {
        /// <summary>
        /// Each login status heard is appended in the order it arrives.
        /// </summary>
        public readonly System.Collections.Generic.List<bool> Heard = new System.Collections.Generic.List<bool>();

        public LoginStatusSink()
        {
            // Registered on creation, so it hears only statuses sent after that.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Security.LoginStatus")]
        private void LoginStatus(bool success)
        {
            Heard.Add(success);
        }
    }
}
