/*
 * Drives the admin screens' view models (backup, rollback, purge, audit, auto numbers, lockout
 * dates, import) against the in-process server, then checks what they leave in its store, the
 * messages they show and the windows they open. Each test class derives from AdminSession, whose
 * constructor puts the session in the company database InfusionCompany0001 as user admin before
 * the test body runs. A test sets up rows straight in Server.Store or through Client, runs a
 * command with Run or AwaitBackground, and then reads the store back. LogoutSink and ReportSink
 * register with the Cinch Mediator to catch the messages that a screen sends the main window.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Staff;
using System.IO;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.ImportExport;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Infusion.ViewModels.MainVMs.System.ChildVMs;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>A session in the company database InfusionCompany0001, with its settings on the server.</summary>
    public abstract class AdminSession : TestSession
    {
        /// <summary>
        /// Backup file names begin with the database name set here, and the rollback list only
        /// shows that database's backups. The settings tests read the settings table back with
        /// Single, so the row added here must stay the only one.
        /// </summary>
        protected AdminSession()
        {
            Session.CurrentUserSession.CurrentDatabase = new DODatabase { PhysicalDatabaseName = "InfusionCompany0001" };
            Session.CurrentUserSession.User.Username = "admin";
            Server.Store.Table<DOApplicationSettingContext>().Add(new DOApplicationSettingContext());
        }

        /// <summary>
        /// The session's client helper, through which tests call the server the way the screens do.
        /// </summary>
        protected Infusion.BFClient.IClientHelper Client
        {
            get { return Session.CurrentClientHelper; }
        }

        protected static string NewFolder()
        {
            // Each call names its folder by a new Guid, so one test's backups and layouts never
            // meet another test's files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Opens a session of another user on the company database.</summary>
        protected void ConnectAnotherUser()
        {
            // This session is user 2 on the same database as ours. A session on another database
            // does not count as connected (see the ConnectedUsers test), so the database name has
            // to match.
            Server.Store.Table<DOUserSession>().Add(new DOUserSession
            {
                User = new DOUser { UserID = 2, Username = "ann" },
                CurrentDatabase = new DODatabase { PhysicalDatabaseName = "InfusionCompany0001" }
            });
        }
    }

    public class BackupTests : AdminSession
    {
        [Fact]
        public void DefaultBackupFolder_SetsTheServersFolder()
        {
            string folder = NewFolder();
            var vm = new DefaultBackupFolderViewModel { NewFolderPath = folder };

            Run(vm, vm.SetFolderCommand);

            // A new view model reads the folder back, so this checks that the server kept it and
            // not only the first view model.
            Assert.Equal(folder, new DefaultBackupFolderViewModel().NewFolderPath);
        }

        [Fact]
        public void CreateBackup_WritesTheDatabaseToTheServerFolder()
        {
            string folder = NewFolder();
            Client.ClientAdmin.SetDefaultBackupFolder(folder);
            var vm = new CreateBackupViewModel();

            Run(vm, vm.BackupCommand);

            // The folder is new, so Single holds only if the backup is its only file. Its name
            // begins with the database name and a space.
            string backup = Directory.GetFiles(folder).Single();
            Assert.StartsWith("InfusionCompany0001 ", Path.GetFileName(backup));
            Assert.Equal("The database was backed up successfully as:" + Environment.NewLine + Path.GetFileName(backup), MessageBox.Shown.Last());
            Assert.Equal("Backup Created", Server.Store.Table<DOEventLog>().Last().Title);
        }

        [Fact]
        public void CreateBackup_NeedsAServerFolder()
        {
            var vm = new CreateBackupViewModel();

            Run(vm, vm.BackupCommand);

            // With no folder set, the command stops at this one message.
            Assert.Equal("You must set a default server backup folder first.", MessageBox.Shown.Single());
        }

        [Fact]
        public void Rollback_RestoresTheDatabaseFromTheChosenBackup_ThenLogsOut()
        {
            string folder = NewFolder();
            Client.ClientAdmin.SetDefaultBackupFolder(folder);
            // The lookups are cut down to LookupID 1 before the backup, so the restore can be
            // checked by the exact list of IDs.
            Server.Store.Table<DOLookupInternal>().Clear();
            Server.Store.Table<DOLookupInternal>().Add(new DOLookupInternal { LookupID = 1 });
            // A group with a member and rights, a report's saved parameters and an editable copy go into the backup too.
            DOSecurityGroup group = Client.ClientSecurity.SaveSecurityGroup(new DOSecurityGroup { Name = "Office" });
            Client.ClientSecurity.SetUserGroups(new DOUser { UserID = 1 }, new List<DOSecurityGroup> { group });
            Client.ClientSecurity.SetGroupSecurityRights(group.SecurityGroupID, new DOSecurityRightContext());
            var report = new DOReport { ReportID = 4, FileName = "Statement.rpx", Parameters = new List<DOReportParameter> { new DOReportParameter { Code = "Branch" } } };
            Server.Store.Table<DOReport>().Add(report);
            // The value North is saved as user 1's parameter value for report 4.
            Client.ClientCommon.SaveReportParameterValues(new DOReport { ReportID = 4, Parameters = new List<DOReportParameter> { new DOReportParameter { Code = "Branch", Value = "North" } } }, 1);
            string layout = Path.Combine(NewFolder(), "Statement.rpx");
            // '<layout/>' is 9 ASCII characters, and File.WriteAllText writes them as 9 bytes. The
            // file size asserted below checks for that number.
            File.WriteAllText(layout, "<layout/>");
            Client.ClientCommon.SaveReportEditableCopyWithFile(report, false, layout, null);
            Client.ClientAdmin.DatabaseBackup();
            // Two changes are made after the backup: a second lookup is added and the user's
            // groups are emptied. The restore must undo both.
            Server.Store.Table<DOLookupInternal>().Add(new DOLookupInternal { LookupID = 2 });
            Client.ClientSecurity.SetUserGroups(new DOUser { UserID = 1 }, new List<DOSecurityGroup>());
            var vm = new RollbackViewModel();
            Assert.NotNull(vm.ConnectedUsersVM);
            // The new folder holds only the backup just made, so the filtered list has exactly one
            // item.
            vm.SelectedRollbackItem = vm.RollbacksWithFilter.Single();
            // It is made before Run so that its Mediator registration is in place when the restore
            // sends Admin.Logout.
            var logout = new LogoutSink();

            Run(vm, vm.RestoreCommand);

            // Lookup 2, added after the backup, is gone: the restored table holds only what the
            // backup had.
            Assert.Equal(new[] { 1 }, Server.Store.Table<DOLookupInternal>().Select(l => l.LookupID));
            Assert.Equal("Office", Client.ClientSecurity.GetGroupsByUserID(1).Single().Name);
            Assert.NotNull(Client.ClientSecurity.GetGroupSecurityRights(group.SecurityGroupID));
            Assert.Equal("North", Client.ClientCommon.GetReport("Statement.rpx", 1, 1, ReportParameterDisplayType.Default).Parameters.Single().Value);
            // 9 is the byte length of the layout file written above, so the editable copy came
            // back with its content.
            Assert.Equal(9, Client.ClientCommon.GetReportToEditFileSize(Client.ClientCommon.GetCustomReportLists().Single()));
            Assert.True(logout.LoggedOut);
        }

        [Fact]
        public void Rollback_NeedsABackupChosen()
        {
            var vm = new RollbackViewModel();

            Run(vm, vm.RestoreCommand);

            Assert.Equal("Please select a rollback item first.", MessageBox.Shown.Single());
        }

        [Fact]
        public void Rollback_ListsOnlyTheBackupsOfTheCurrentDatabase()
        {
            string folder = NewFolder();
            Client.ClientAdmin.SetDefaultBackupFolder(folder);
            // The two number groups after the database name are read as the backup's date and
            // time, as the asserts below show. The second file belongs to another database and
            // must be left out.
            File.WriteAllText(Path.Combine(folder, "InfusionCompany0001 20260331 1455.zip"), "");
            File.WriteAllText(Path.Combine(folder, "InfusionCompany0002 20260331 1455.zip"), "");

            var rollback = new RollbackViewModel().RollbacksWithFilter.Single();

            Assert.Equal(new DateTime(2026, 3, 31), rollback.Date);
            Assert.Equal(new TimeSpan(14, 55, 0), rollback.Time);
        }

        [Fact]
        public void RollbackOptions_SavesThePreferences_AndRemakesTheSystemSchedules()
        {
            // Schedule 1 is a system schedule, which the save remakes. Schedule 2 belongs to a
            // user and must survive.
            Server.Store.Table<DOAdminBackupSchedule>().Add(new DOAdminBackupSchedule { AdminBackupScheduleID = 1, IsSystem = true });
            Server.Store.Table<DOAdminBackupSchedule>().Add(new DOAdminBackupSchedule { AdminBackupScheduleID = 2, UserID = 1 });
            var vm = new RollbackOptionsViewModel { SelectedFrequencyID = 6, SelectedCapLimit = 5 };

            // The save runs under AwaitBackground before any assert reads the store.
            AwaitBackground(() => Run(vm, vm.SaveRollbackPrefsCommand));

            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            // The settings keep these IDs as strings.
            Assert.Equal("6", settings.System_RollbackFrequencyID);
            Assert.Equal("5", settings.System_RollbackCapLimit);
            var system = Server.Store.Table<DOAdminBackupSchedule>().Where(s => s.IsSystem).ToList();
            // The remade system schedules are seven, one per day from GlobalConstants.MinimumDate
            // at day offsets 0 to 6, in that order.
            Assert.Equal(Enumerable.Range(0, 7).Select(d => GlobalConstants.MinimumDate.AddDays(d)), system.Select(s => s.ScheduleDateTime));
            Assert.Contains(Server.Store.Table<DOAdminBackupSchedule>(), s => s.AdminBackupScheduleID == 2);
            Assert.True(vm.CanSavePref);
            Assert.Equal("Rollback preferences saved.", MessageBox.Shown.Single());
        }

        [Fact]
        public void ScheduledBackups_AddsTheTickedDaysAtTheHour_OnceOnly()
        {
            // Monday and Wednesday at 14:00 are stored on days of 1900: Monday as 1 January and
            // Wednesday as 3 January, per the assert below.
            var vm = new ScheduledBackupsViewModel { IsMonday = true, IsWednesday = true, SelectedTime = new TimeSpan(14, 0, 0) };

            Run(vm, vm.AddScheduleCommand);

            Assert.Equal(new[] { new DateTime(1900, 1, 1, 14, 0, 0), new DateTime(1900, 1, 3, 14, 0, 0) },
                vm.AllSchedules.Select(s => s.ScheduleDateTime));
            Assert.Equal("Backup schedule added.", MessageBox.Shown.Last());

            // Adding the same days again is refused, and the store keeps its two rows.
            Run(vm, vm.AddScheduleCommand);
            Assert.Equal("Backup schedule exists already or could not be added.", MessageBox.Shown.Last());
            Assert.Equal(2, Server.Store.Table<DOAdminBackupSchedule>().Count);
        }

        [Fact]
        public void ScheduledBackups_DeletesTheSelectedSchedule_AndNeedsOne()
        {
            // A schedule exists but none is selected, so the first delete only shows the message.
            Client.ClientAdmin.AddAdminBackupSchedule(new DOAdminBackupSchedule { ScheduleDateTime = new DateTime(1900, 1, 1, 9, 0, 0) });
            var vm = new ScheduledBackupsViewModel();

            Run(vm, vm.DeleteScheduleCommand);
            Assert.Equal("Backup schedule does not exist or could not be deleted.", MessageBox.Shown.Single());

            vm.SelectedSchedule = vm.AllSchedules.Single();
            Run(vm, vm.DeleteScheduleCommand);
            // The delete empties both the screen's list and the server's table.
            Assert.Empty(vm.AllSchedules);
            Assert.Empty(Server.Store.Table<DOAdminBackupSchedule>());
        }

        [Fact]
        public void LocalBackup_WritesThePiecesTheServerHandsBackIntoTheLocalFile()
        {
            // The local backup's download (CustomBackupWrapper) joins its paths with backslashes, so it is followed through the code;
            // here its step that appends each piece of the server's backup to the local file.
            string folder = NewFolder();
            Client.ClientAdmin.SetDefaultBackupFolder(folder);
            // DatabaseBackup returns the name of the file it wrote in the server folder.
            string name = Client.ClientAdmin.DatabaseBackup();
            int length = (int)Client.ClientAdmin.GetBackupFileLength(name);
            // The trailing separator is needed because the local file is read back as local +
            // name, with no path join.
            string local = NewFolder() + Path.DirectorySeparatorChar;
            var vm = new CreateBackupViewModel { IsLocal = true };

            // The two calls split the backup at byte 100: first 100 bytes from 0, then the rest
            // from 100. The backup must therefore be longer than 100 bytes, and the second piece
            // has to land after the first for the files to match.
            vm.DatabaseBackupFromStream(Client.ClientAdmin.GetBackupFileFromStream(name, 100, 0), name, local);
            vm.DatabaseBackupFromStream(Client.ClientAdmin.GetBackupFileFromStream(name, length - 100, 100), name, local);

            // The local copy must equal the server's file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, name)), File.ReadAllBytes(local + name));
        }
    }

    public class PurgeAndAuditTests : AdminSession
    {
        [Fact]
        public void PurgeData_EmptiesWhatIsTicked_ThenLogsOut()
        {
            // One row goes in each table that the ticked boxes cover. Tax group 2 is there to be
            // replaced.
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember());
            Server.Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup { TaxGroupID = 2 });
            Server.Store.Table<DOFinTaxRate>().Add(new DOFinTaxRate { FinTaxRateID = 1 });
            Server.Store.Table<DOEventLog>().Add(new DOEventLog { EventLogID = 1 });
            var vm = new PurgeDataViewModel();
            // With no box ticked, the command cannot run.
            Assert.False(vm.PurgeCommand.CanExecute(null));
            vm.IsPurgeStaff = vm.IsPurgeCashbookTax = vm.IsPurgeSystemInfo = true;
            var logout = new LogoutSink();

            Run(vm, vm.PurgeCommand);

            Assert.Empty(Server.Store.Table<DOStaffMember>());
            // The tax purge leaves one group, named Custom, in place of tax group 2.
            Assert.Equal("Custom", Server.Store.Table<DOFinTaxGroup>().Single().TaxGroup);
            Assert.Empty(Server.Store.Table<DOFinTaxRate>());
            Assert.Empty(Server.Store.Table<DOEventLog>());
            // The messages are the confirmation, the result and the restart notice, in this order.
            Assert.Equal(new[] { "Are you sure you wish to purge data?", "Database purged.", "Infusion will now restart." }, MessageBox.Shown);
            // LoggedOut holds the bool that the Admin.Logout message carried.
            Assert.True(logout.LoggedOut);
        }

        [Fact]
        public void PurgeData_WaitsForTheOtherUsersToLogOut()
        {
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember());
            ConnectAnotherUser();
            var vm = new PurgeDataViewModel { IsPurgeStaff = true };

            Run(vm, vm.PurgeCommand);

            // Nothing is purged while ann's session is open on the same database.
            Assert.Single(Server.Store.Table<DOStaffMember>());
            Assert.Equal("There are connected users. Users must log out before any data can be purged.", MessageBox.Shown.Single());
        }

        [Fact]
        public void ConnectedUsers_AreTheSessionsOnTheDatabase_LessOurOwn()
        {
            // Bob is on InfusionCompany0002, so he is not listed and does not count.
            Server.Store.Table<DOUserSession>().Add(new DOUserSession
            {
                User = new DOUser { UserID = 3, Username = "bob" },
                CurrentDatabase = new DODatabase { PhysicalDatabaseName = "InfusionCompany0002" }
            });
            var vm = new ConnectedUsersViewModel();
            // Our own session is listed, yet IsAnyConnectedUser is false while it is the only one.
            Assert.Equal(new[] { "admin" }, vm.ConnectedUsers);
            Assert.False(vm.IsAnyConnectedUser());

            ConnectAnotherUser();
            // Refresh reads the sessions again, so ann now shows, ahead of admin.
            Run(vm, vm.RefreshCommand);

            Assert.Equal(new[] { "ann", "admin" }, vm.ConnectedUsers);
            Assert.True(vm.IsAnyConnectedUser());
        }

        [Fact]
        public void Audit_ListsTheEventsOfTheDates_AndSelectsTheLast()
        {
            var events = Server.Store.Table<DOEventLog>();
            // One event is a year back and two are from today. The screen's starting dates take
            // only today's two.
            events.Add(new DOEventLog { EventLogID = 1, EventDate = DateTime.Today.AddYears(-1) });
            events.Add(new DOEventLog { EventLogID = 2, EventDate = DateTime.Today });
            events.Add(new DOEventLog { EventLogID = 3, EventDate = DateTime.Today });
            AuditViewModel vm = null;

            // The view model is built under AwaitBackground so that its list is filled before the
            // asserts.
            AwaitBackground(() => vm = new AuditViewModel());
            Assert.Equal(new[] { 2, 3 }, vm.AuditsAfterFilter.Select(e => e.EventLogID));
            // The last event in the list is the one selected.
            Assert.Equal(3, vm.SelectedEvent.EventLogID);

            // Moving the start date back a year brings event 1 in, while the selection stays on
            // event 3.
            AwaitBackground(() => vm.StartDate = DateTime.Today.AddYears(-1));
            Assert.Equal(3, vm.AuditsAfterFilter.Count);
            Assert.Equal(3, vm.SelectedEvent.EventLogID);
        }

        [Fact]
        public void Audit_ShowsTheSelectedEventsDetail()
        {
            AuditViewModel vm = null;
            AwaitBackground(() => vm = new AuditViewModel());
            // The detail cannot open while no event is selected.
            Assert.False(vm.ViewDetailCommand.CanExecute(null));
            vm.SelectedEvent = new DOEventLog { EventLogID = 9 };

            Run(vm, vm.ViewDetailCommand);

            var shown = Visualizer.Opened.Single();
            Assert.Equal("Common.GenericWindow", shown.Key);
            // Assert.Same checks that the detail screen holds the very event selected, not a copy.
            Assert.Same(vm.SelectedEvent, ((AuditDetailViewModel)shown.Value).SelectedEvent);
        }

        [Fact]
        public void Audit_PrintAsksTheMainWindowForTheAuditReport()
        {
            AuditViewModel vm = null;
            AwaitBackground(() => vm = new AuditViewModel());
            var report = new ReportSink();

            Run(vm, vm.PrintReportCommand);

            // ReportSink caught the Report.LoadReportViewMessage that the print sent, with its
            // report type.
            Assert.Equal(ReportType.AuditEventReport, report.Type);
        }

        // The product screen saves through SaveProduct (its wait cursor is WPF) and the change log reads what follows.
        [Fact]
        public void ChangeLog_SavingAProductRecordsEachChangedField()
        {
            // The first product saved here gets ProductID 1, which the fetch below relies on.
            Client.ClientProducts.SaveProduct(new DOProduct { ProductCode = "P1", Description = "Bolt" });
            DOProduct product = Client.ClientProducts.GetProductByProductIDFull(1);
            product.Description = "Hex bolt";
            // Two fields change, so two keys are recorded, in this order.
            product.IsActive = true;

            Client.ClientProducts.SaveProduct(product);

            var keys = Client.ClientAudit.GetAuditChangeEntityKeys(InfusionEntity.eProduct);
            Assert.Equal(new[] { "Description", "Active" }, keys.Select(k => k.Description));
            // The first key, Description, has a single change that holds the old and new text.
            var change = Client.ClientAudit.GetAuditChangesByKey(InfusionEntity.eProduct, 1, (AuditChangeEntityKey)keys[0].Member).Single();
            Assert.Equal(new[] { "Bolt", "Hex bolt" }, new[] { change.OldValue, change.NewValue });
        }

        // The account screen edits the bank account number of the account it fetched (its notes panel is WPF), then saves.
        [Fact]
        public void ChangeLog_SavingAGLAccountRecordsItsBankAccountNumber()
        {
            // The account goes straight into the store, with a bank account number ending in -00.
            Server.Store.Table<DOFinAccountGL>().Add(new DOFinAccountGL { AccountID = 1, AccountCode = "1000", Name = "Cheque", BankAccount = new DOFinBankAccount { AccountID = 1, BankAccountNumber = "12-3456-7890123-00" } });
            DOFinAccountGL account = Client.ClientFinancial.GetGLAccount(1);
            account.BankAccount.BankAccountNumber = "12-3456-7890123-01";

            Client.ClientFinancial.SaveGLAccount(account);

            // There must be exactly one change for the FinancialAccount entity, since only the
            // bank account number differs.
            var change = Server.Store.Table<DOAuditChange>().Single(c => c.Entity == InfusionEntity.FinancialAccount);
            Assert.Equal(new[] { "Bank Account Number", "12-3456-7890123-00", "12-3456-7890123-01" }, new[] { change.AuditDesc, change.OldValue, change.NewValue });
        }
    }

    public class SettingsTests : AdminSession
    {
        [Fact]
        public void AutoGenerateNumber_SetsTheNextNumber()
        {
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.ReceiveInventory, AuditNum = 10 });
            var vm = new AutoGenerateNumberViewModel { AutoNumType = AuditNumType.ReceiveInventory };
            // A stored 10 is the last number used, so the screen shows the next one, 11.
            Assert.Equal("11", vm.NextAutoNumber);
            vm.NextAutoNumber = "25";

            Run(vm, vm.SetAssetAutoNumCommand);

            // The command opens one window on the way, the GenericWindow.
            Assert.Equal("Common.GenericWindow", Visualizer.Opened.Single().Key);
            // Entering 25 stores 24, one less, so that the next number given out is 25.
            Assert.Equal(24, Server.Store.Table<DOAuditNum>().Single().AuditNum);
            Assert.Equal("25", vm.NextAutoNumber);
        }

        [Fact]
        public void AutoGenerateNumber_RefusesALowerNumber_ButASuperUserMayConfirmOne()
        {
            Server.Store.Table<DOAuditNum>().Add(new DOAuditNum { AuditNumType = AuditNumType.ReceiveInventory, AuditNum = 10 });
            var vm = new AutoGenerateNumberViewModel { AutoNumType = AuditNumType.ReceiveInventory, NextAutoNumber = "5" };

            // The window that the command opens gets false as its answer.
            Visualizer.Results.Enqueue(false);
            Run(vm, vm.SetAssetAutoNumCommand);
            // That window's view model is an EnterDescriptionViewModel, and its Description
            // carries the broken rule that refuses the lower number.
            var entry = (EnterDescriptionViewModel)Visualizer.Opened.Single().Value;
            Assert.Equal("The next auto number cannot be less than the currently set number.", entry.Description.GetBrokenRules().Single().Description);

            // As a super user, the same entry of 5 goes through after a warning. The store gets 4,
            // one less than 5, and an event is logged.
            Session.CurrentUserSession.User.IsSuperUser = true;
            Run(vm, vm.SetAssetAutoNumCommand);
            Assert.StartsWith("Reducing an Auto generated number", MessageBox.Shown.Single());
            Assert.Equal(4, Server.Store.Table<DOAuditNum>().Single().AuditNum);
            Assert.Equal("Auto Number Reduced", Server.Store.Table<DOEventLog>().Single().Title);
        }

        [Fact]
        public void LockoutDates_ShowTheModulesInUse_AndEditTheSettingsOfTheChosenOne()
        {
            var lookups = Server.Store.Table<DOLookupInternal>();
            // Only these three modules are in the lockout list: Master as 100, FixedAsset as 101
            // and Financials as 102.
            lookups.RemoveAll(l => l.Collection == LookupInternal.modLockoutDate);
            lookups.Add(new DOLookupInternal { LookupID = 100, Collection = LookupInternal.modLockoutDate, Member = (int)LockoutDateModuleType.Master });
            lookups.Add(new DOLookupInternal { LookupID = 101, Collection = LookupInternal.modLockoutDate, Member = (int)LockoutDateModuleType.FixedAsset });
            lookups.Add(new DOLookupInternal { LookupID = 102, Collection = LookupInternal.modLockoutDate, Member = (int)LockoutDateModuleType.Financials });
            // With the fixed assets module on, the screen shows Master and FixedAsset and leaves
            // Financials out.
            Session.CurrentUserSession.HasModuleFixedAssets = true;
            var setup = new SystemSetupViewModel();
            var vm = setup.SystemLockoutDatesVM;
            Assert.Equal(new[] { 100, 101 }, vm.LockoutDateCategories.Select(c => c.LookupID));

            vm.SelectedCategory = vm.LockoutDateCategories[1];
            vm.DaysBefore = 5;
            // A DaysAfter of -2 is kept as 0, as the assert below shows.
            vm.DaysAfter = -2;
            vm.CurrentLockoutDateType = LockoutDateType.DaysBeforeAndAfter;

            // Setting the properties writes into the session's settings at once, before any save,
            // and only into the chosen module's fields.
            var settings = Session.CurrentApplicationSettingContext;
            Assert.Equal("5", settings.System_FixedAssetLockoutDateDaysBefore);
            Assert.Equal("0", settings.System_FixedAssetLockoutDateDaysAfter);
            Assert.Equal("DaysBeforeAndAfter", settings.System_FixedAssetLockoutDateType);
            Assert.Null(settings.System_MasterLockoutDateDaysBefore);

            // Save returns true and writes the session's settings to the server's single settings
            // row.
            Assert.Equal(true, Run(setup, setup.SaveCommand));
            Assert.Equal("5", Server.Store.Table<DOApplicationSettingContext>().Single().System_FixedAssetLockoutDateDaysBefore);
        }
    }

    // ImportExportViewModel runs over collection views (WPF): its routine is built here as its save builds it.
    public class ImportExportTests : AdminSession
    {
        /// <summary>Imports the file (its first line the headers) by a routine of the first product fields.</summary>
        private string ImportProducts(int fieldCount, string csv)
        {
            var admin = Client.ClientAdmin;
            var routine = admin.CreateNewImportExportRoutine(ImportExportType.Import, ImportExportFileType.CSV, (int)ImportRoutineDataTypes.Products, "Products");
            routine.HasColumnHeaders = true;
            // The routine takes the first fieldCount fields in the order the server gives them, so
            // a CSV's columns must come in that same order. The header line is not imported.
            foreach (DOImportExportField field in admin.GetImportExportAvailableFields(ImportExportType.Import, routine.RoutineDataType).Take(fieldCount))
                routine.ActualFields.Add(new DOImportExportRoutineField { ImportExportFieldID = field.ImportExportFieldID });
            admin.SaveImportExportRoutine(routine);
            // The routine is read back by ID after the save, so the import runs on what the server
            // stored.
            return admin.ImportData(admin.GetImportExportRoutineByID(routine.ImportExportRoutineID), new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csv)));
        }

        [Fact]
        public void Import_TakesTheGoodLines_AndNamesTheBadOne()
        {
            // Import offers two data types, Products and GL Chart of Accounts, in that order.
            Assert.Equal(new[] { "Products", "GL Chart of Accounts" }, Client.ClientAdmin.GetImportExportDataTypes(ImportExportType.Import).Select(t => t.Description));

            string result = ImportProducts(4, "Code,Description,Active,Cost\nP1,Bolt,true,1.50\nP2,Nut,false,0.20\nP3,Washer,true,cheap\n");

            // The bad line is named and skipped, while the two good lines go in.
            Assert.Equal("2 record(s) imported." + Environment.NewLine + "Line 4 was not imported: 'cheap' is not a valid Latest Landed Cost.", result);
            Assert.Equal(new[] { 1.50m, 0.20m }, Server.Store.Table<DOProduct>().Select(p => p.LatestLandedCost));
        }

        [Fact]
        public void Import_UpdatesTheProductOfAnExistingCode_AndAnImportedProductOpens()
        {
            // WIDGET1 already exists as product 1, with the description Old.
            Server.Store.Table<DOProduct>().Add(new DOProduct { ProductID = 1, ProductCode = "WIDGET1", Description = "Old", PromptNotes = string.Empty, PricingLevels = new List<DOProductPricingLevel>() });

            Assert.Equal("2 record(s) imported.", ImportProducts(2, "Code,Description\nWIDGET1,Widget\nWIDGET2,Gadget\n"));

            // There are still only two products: WIDGET1 was updated to Widget and only WIDGET2
            // was added.
            Assert.Equal(new[] { "Widget", "Gadget" }, Server.Store.Table<DOProduct>().Select(p => p.Description));
            var screen = new AddEditProductViewModel { CurrentProduct = Client.ClientProducts.GetProductByProductCode("WIDGET2") };
            // An imported product opens with an empty PricingLevels list and a PromptNotes of an
            // empty string, not null.
            Assert.Empty(screen.PricingLevels);
            Assert.Equal(string.Empty, screen.CurrentProduct.PromptNotes);
        }

        [Fact]
        public void LockoutDates_AndRollbackOptions_OpenOnTheStartLists()
        {
            var lockout = new SystemLockoutDatesViewModel();
            // On the start lists, the lockout screen holds only Master and selects it.
            Assert.Equal("Master", lockout.SelectedCategory.Description);
            Assert.Equal(new[] { "Master" }, lockout.LockoutDateCategories.Select(c => c.Description));

            var rollback = new RollbackOptionsViewModel();
            // The rollback screen's selected frequency and cap are members of its lists, and these
            // are their descriptions.
            Assert.Equal("24 times a day", rollback.RollbackFrequencies.Single(f => f.Member == rollback.SelectedFrequencyID).Description);
            Assert.Equal("3", rollback.RollbackCapLimits.Single(c => c.Member == rollback.SelectedCapLimit).Description);
        }
    }

    /// <summary>Stands where the main window listens for the logout that a restore or purge asks for.</summary>
    public class LogoutSink
    {
        /// <summary>
        /// The Admin.Logout message sets this field, and it stays false until one comes.
        /// </summary>
        public bool LoggedOut;

        public LogoutSink()
        {
            // Registering lets the Mediator call the method marked with the message name.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Admin.Logout")]
        private void Logout(bool dummy)
        {
            // The field takes whatever the message carried, so a test's True assert checks that
            // true was sent.
            LoggedOut = dummy;
        }
    }

    /// <summary>Stands where the main window listens for the report to open.</summary>
    public class ReportSink
    {
        /// <summary>
        /// The type stays null until a Report.LoadReportViewMessage arrives.
        /// </summary>
        public ReportType? Type;

        public ReportSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Report.LoadReportViewMessage")]
        private void Load(ReportType type)
        {
            Type = type;
        }
    }
}
