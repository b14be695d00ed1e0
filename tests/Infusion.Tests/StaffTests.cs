/*
 * Covers the security group dialogs, the staff details tabs and a login that reads back group
 * permissions, all against the test session's store. SecurityGroupTests drives the add and edit
 * group dialog, plus the pickers that add groups to a user and users to a group. StaffDetailsTests
 * drives the sales budget tab, the party details form and a group's permissions through to a fresh
 * login. CountryListener catches the mediator message the party details form sends when its
 * country changes. Dialogs are driven through Run, whose returned close value the tests compare
 * with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    public class SecurityGroupTests : TestSession
    {
        /// <summary>
        /// Purging every existing group before each test lets the first saved group take id 1,
        /// which AddGroup_SavesTheNewGroup asserts. It also lets Single() lookups see only the
        /// groups a test saved.
        /// </summary>
        public SecurityGroupTests()
        {
            // These tests build the groups they read: the company's start group goes first.
            Client.ClientSecurity.PurgeSecurityGroup(Client.ClientSecurity.GetSecurityGroups(), true);
        }

        /// <summary>
        /// Read from the session on each access rather than kept in a field.
        /// </summary>
        private Infusion.BFClient.IClientHelper Client
        {
            get { return Session.CurrentClientHelper; }
        }

        /// <summary>Builds the group dialog as the user management screen does for Add Group and Edit Group.</summary>
        private ManageGroupViewModel GroupDialog(DOSecurityGroup group)
        {
            var vm = new ManageGroupViewModel();
            vm.SecurityGroup = group;
            // BeginEdit runs after SecurityGroup is set. The cancel test relies on the name being
            // restored to what the group held at this point.
            vm.BeginEdit();
            return vm;
        }

        [Fact]
        public void AddGroup_SavesTheNewGroup()
        {
            // The group is created but not stored; it gets its id only when the dialog saves it.
            var vm = GroupDialog(Client.ClientSecurity.CreateSecurityGroup());
            vm.GroupName.DataValue = "Sales";
            vm.Description.DataValue = "Sales staff";

            Assert.Equal(true, Run(vm, vm.SaveGroupCommand));

            var saved = Server.Store.Table<DOSecurityGroup>().Single();
            Assert.Equal(new object[] { 1, "Sales", "Sales staff" }, new object[] { saved.SecurityGroupID, saved.Name, saved.Description });
            // The id the server assigned is written back onto the dialog's own group object, not
            // only onto the stored row.
            Assert.Equal(1, vm.SecurityGroup.SecurityGroupID);
        }

        [Fact]
        public void AddGroup_NeedsAName()
        {
            var vm = GroupDialog(Client.ClientSecurity.CreateSecurityGroup());

            // A blank name leaves Save disabled and produces exactly one broken rule on GroupName.
            Assert.False(vm.SaveGroupCommand.CanExecute(null));
            Assert.Equal("Group name cannot be empty", vm.GroupName.GetBrokenRules().Single().Description);
        }

        [Fact]
        public void EditGroup_CancelPutsTheNameBack_SaveRenamesTheStoredGroup()
        {
            var group = Client.ClientSecurity.SaveSecurityGroup(new DOSecurityGroup { Name = "Sales" });

            var vm = GroupDialog(group);
            vm.GroupName.DataValue = "Buyers";
            // Cancel closes with false and puts back the name the group had when BeginEdit ran.
            Assert.Equal(false, Run(vm, vm.CancelEditGroupCommand));
            Assert.Equal("Sales", vm.SecurityGroup.Name);

            // The second dialog gets the group fetched again through the client, and saving it
            // renames the single stored group.
            vm = GroupDialog(Client.ClientSecurity.GetSecurityGroups().Single());
            vm.GroupName.DataValue = "Buyers";
            Assert.Equal(true, Run(vm, vm.SaveGroupCommand));
            Assert.Equal("Buyers", Server.Store.Table<DOSecurityGroup>().Single().Name);
        }

        [Fact]
        public void AddGroupToUser_AddsTheChosenGroupsToTheUsersGroups()
        {
            var sales = Client.ClientSecurity.SaveSecurityGroup(new DOSecurityGroup { Name = "Sales" });
            var buyers = Client.ClientSecurity.SaveSecurityGroup(new DOSecurityGroup { Name = "Buyers" });
            // User 5 starts in Sales only, so Buyers is the one group available to add.
            Client.ClientSecurity.SetUserGroups(new DOUser { UserID = 5 }, new[] { sales }.ToList());
            var usersGroups = Client.ClientSecurity.GetGroupsByUserID(5);
            var vm = new AddGroupToUserViewModel
            {
                AvailableGroups = new ObservableCollection<DOSecurityGroup>(Client.ClientSecurity.GetAvailableGroupsByUserID(5)),
                UsersGroups = new ObservableCollectionWrapper<DOSecurityGroup>(usersGroups)
            };
            // Buyers is the only group in AvailableGroups, and the dialog preselects it.
            Assert.Equal("Buyers", vm.SelectedGroup.Name);

            // OK with nothing in GroupsToAdd still closes with true but adds nothing, so the user
            // keeps just Sales.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Single(usersGroups);

            // The chosen groups are appended after the existing ones, in the list that the
            // ObservableCollectionWrapper wraps. The checked order is therefore Sales, then
            // Buyers.
            vm.GroupsToAdd = new ObservableCollection<object> { vm.SelectedGroup };
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(new[] { "Sales", "Buyers" }, usersGroups.Select(g => g.Name));
        }

        [Fact]
        public void AddUserToGroup_OffersTheUsersOutsideTheGroup_AndAddsTheChosenOnes()
        {
            var sales = Client.ClientSecurity.SaveSecurityGroup(new DOSecurityGroup { Name = "Sales" });
            var staff = Server.Store.Table<DOStaffMember>();
            staff.Add(new DOStaffMember { StaffMemberID = 1, StaffCode = "ANN", IsActive = true, User = new DOUser { UserID = 1 } });
            staff.Add(new DOStaffMember { StaffMemberID = 2, StaffCode = "BOB", IsActive = true, User = new DOUser { UserID = 2 } });
            // CAT's user has no UserID set.
            staff.Add(new DOStaffMember { StaffMemberID = 3, StaffCode = "CAT", IsActive = true, User = new DOUser() });
            // The first staff member with a user is ANN, as the final assertion shows, so Sales
            // starts with ANN alone.
            Client.ClientSecurity.SetGroupUsers(sales, Client.ClientStaff.GetStaffMembersWithUsers(false).Take(1).ToList());
            var vm = new AddUserToGroupViewModel
            {
                AvailableUsers = new ObservableCollection<DOStaffMember>(Client.ClientStaff.GetAvailableStaffMembersByGroupID(sales.SecurityGroupID)),
                GroupsUsers = new ObservableCollection<DOStaffMember>(Client.ClientStaff.GetStaffMembersByGroupID(sales.SecurityGroupID))
            };
            // ANN is already in Sales. CAT, whose user has no id, is not offered either, so BOB is
            // the only candidate.
            Assert.Equal(new[] { "BOB" }, vm.AvailableUsers.Select(s => s.StaffCode));

            vm.UsersToAdd = new ObservableCollection<object> { vm.SelectedUser };
            Assert.Equal(true, Run(vm, vm.OKCommand));
            // BOB, taken from SelectedUser, is appended after ANN.
            Assert.Equal(new[] { "ANN", "BOB" }, vm.GroupsUsers.Select(s => s.StaffCode));
        }
    }

    public class StaffDetailsTests : TestSession
    {
        /// <summary>
        /// Writes the settings the budget tab reads. The financial year start sets which budget is
        /// loaded and which months label the periods. The no-decimals flag overrides NumericMask
        /// and System_DecimalPlaces, as the second budget test shows.
        /// </summary>
        private void Settings(bool budgetsNoDecimals)
        {
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            settings.System_FinancialYear = new DateTime(2026, 4, 1);
            settings.Financials_BudgetsNoDecimals = budgetsNoDecimals;
            settings.NumericMask = "n2";
            settings.System_DecimalPlaces = 2;
        }

        [Fact]
        public void StaffBudget_IsTheSavedOneOfTheFinancialYear_OrANewOne()
        {
            Settings(false);
            var budgets = Server.Store.Table<DOStaffMemberBudget>();
            budgets.Add(new DOStaffMemberBudget { StaffMemberID = 7, FinancialYear = new DateTime(2025, 4, 1) });
            // Member 7 has budgets for the previous and the current financial year. The tab must
            // pick the one matching the settings' year.
            budgets.Add(new DOStaffMemberBudget { StaffMemberID = 7, FinancialYear = new DateTime(2026, 4, 1) });
            var vm = new StaffMemberBudgetViewModel();

            vm.CurrentStaffMember = new DOStaffMember { StaffMemberID = 7 };
            Assert.Equal(new DateTime(2026, 4, 1), vm.Budget.FinancialYear);
            // With decimals allowed, the budget takes System_DecimalPlaces, here 2.
            Assert.Equal(2, vm.Budget.NumberOfStandardDecimals);

            vm.CurrentStaffMember = new DOStaffMember { StaffMemberID = 8 };
            // Member 8 has no saved budget, so a new one is made for id 8 in the settings'
            // financial year.
            Assert.Equal(new object[] { 8, new DateTime(2026, 4, 1) }, new object[] { vm.Budget.StaffMemberID, vm.Budget.FinancialYear });
            // Making that budget does not store it; the table still holds the two seeded rows.
            Assert.Equal(2, budgets.Count);

            // The staff screen's save (behind a WPF wait cursor) saves the budget as the tab holds it.
            vm.Budget.Period1 = 1500;
            vm.Budget.Period12 = 900;
            Session.CurrentClientHelper.ClientStaff.SaveStaffMemberBudget(vm.Budget);
            var reopened = new StaffMemberBudgetViewModel { CurrentStaffMember = new DOStaffMember { StaffMemberID = 8 } };
            // A new tab for member 8 finds the saved budget, with Period1 1500 and Period12 900.
            Assert.Equal(new[] { 1500d, 900d }, new[] { reopened.Budget.Period1, reopened.Budget.Period12 });
        }

        [Fact]
        public void StaffBudget_WithoutDecimals_ShowsWholeNumbers_InMonthsFromTheFinancialYear()
        {
            Settings(true);
            var vm = new StaffMemberBudgetViewModel { CurrentStaffMember = new DOStaffMember { StaffMemberID = 7 } };

            // The no-decimals flag gives mask "n0" and zero decimals, even though NumericMask is
            // "n2".
            Assert.Equal("n0", vm.BudgetMaskFormat);
            Assert.Equal(0, vm.Budget.NumberOfStandardDecimals);
            var months = CultureInfo.CurrentCulture.DateTimeFormat;
            // Period labels start at the financial year's month. With the year starting in month
            // 4, Period1 is month 4's name and Period12 is month 3's, taken from the current
            // culture.
            Assert.Equal(new[] { months.GetMonthName(4), months.GetMonthName(3) }, new[] { vm.Period1, vm.Period12 });
            // The label names the start year of the financial year and the following year.
            Assert.Equal("These sales budgets are for the 2026/2027 financial year. ", vm.BudgetLabel);
        }

        [Fact]
        public void PartyDetails_NeedAFirstNameAndValidEmails()
        {
            // The personal email is valid and the business one is not. With no first name set,
            // exactly two rules are broken, and they are compared after sorting by text.
            var vm = new PartyDetailsViewModel { CurrentPartyDetail = new DOContactDetail { EmailPersonal = "ann@example.co.nz", EmailBusiness = "ann at work" } };
            Assert.False(vm.IsValid);
            Assert.Equal(new[] { "Firstname cannot be empty.", "The entered email address is invalid." },
                vm.CachedListOfDataWrappers.SelectMany(w => w.GetBrokenRules()).Select(r => r.Description).OrderBy(d => d));

            vm.FirstName.DataValue = "Ann";
            vm.EmailBusiness.DataValue = "ann@shop.co.nz";
            Assert.True(vm.IsValid);
            vm.EmailPersonal.DataValue = string.Empty;
            // An empty personal email is accepted as valid.
            Assert.True(vm.IsValid);
        }

        [Fact]
        public void PartyDetails_ChoosingACountry_SetsTheDetailsCountryAndPhoneMasks_AndTellsTheScreen()
        {
            var detail = new DOContactDetail();
            var vm = new PartyDetailsViewModel { CurrentPartyDetail = detail };
            // A new detail with no country shows New Zealand as the selected country.
            Assert.Equal("New Zealand", vm.SelectedCountry.Name);
            // The listener registers with the mediator in its constructor, so it must exist before
            // the country changes.
            var listener = new CountryListener();

            // Setting only the id on the country wrapper updates three things: the detail's
            // Country object, the message to the listener and the phone masks.
            vm.Country.DataValue = 13;

            Assert.Equal("Australia", detail.Country.Name);
            Assert.Equal("Australia", listener.Country);
            Assert.Equal(new[] { "(00) 0000 0000", "0000 000 000" }, new[] { vm.HomePhoneMask, vm.BusinessMobilePhoneMask });
        }

        [Fact]
        public void NewUser_LogsInWithTheRolesItsGroupsPermissionsTick()
        {
            var client = Session.CurrentClientHelper.ClientSecurity;
            // The logged-in test session holds both roles. The later login shows that the new user
            // does not inherit them.
            Assert.True(Session.CurrentUserSession.HasRoleStaff_Manage_Add && Session.CurrentUserSession.HasRoleAdmin_Database_Backups_Restore);
            var sales = client.SaveSecurityGroup(new DOSecurityGroup { Name = "Sales" });
            var user = client.SaveUser(new DOUser { Username = "ANN", Password = "pw" });
            client.SetUserGroups(user, new List<DOSecurityGroup> { sales });

            // The user management screen opens the group's permissions so; their save (behind a WaitCursor, WPF) sends them to SetGroupSecurityRights.
            var vm = new EditPermissionsViewModel(sales.SecurityGroupID, true);
            // A new group is shown all 23 rights, none of them ticked.
            Assert.Equal(23, vm.SecurityRights.Count);
            Assert.DoesNotContain(vm.SecurityRights, r => r.Allowed);
            foreach (var right in vm.SecurityRights.Where(r => r.Name == "Staff.Manage.Enquire" || r.Name == "Admin.Database.Backups.Create"))
                right.Allowed = true;
            // The whole list is sent, ticked and unticked rights alike, as the permissions
            // screen's save does.
            client.SetGroupSecurityRights(sales.SecurityGroupID, new DOSecurityRightContext { SecurityRights = vm.SecurityRights.ToList() });

            // Logging in as the new user derives each role flag from the rights ticked for the
            // user's groups. The two ticked rights come out true, the rest false.
            var session = client.Login(new DOEnvironment(), ApplicationType.BFInfusion, 1, "ANN", "pw");
            Assert.Equal(new[] { true, true, false, false, false },
                new[] { session.HasRoleStaff_Manage_Enquire, session.HasRoleAdmin_Database_Backups_Create, session.HasRoleStaff_Manage_Add,
                    session.HasRoleAdmin_Database_Backups_Restore, session.HasModuleFixedAssets });
            // Reopening the group's permissions shows exactly the two saved rights ticked,
            // compared in name order.
            Assert.Equal(new[] { "Admin.Database.Backups.Create", "Staff.Manage.Enquire" }, new EditPermissionsViewModel(sales.SecurityGroupID, true).SecurityRights.Where(r => r.Allowed).Select(r => r.Name).OrderBy(n => n));
        }
    }

    /// <summary>Stands where a screen listens for the party's country.</summary>
    public class CountryListener
    {
        /// <summary>
        /// Holds the last country name the mediator delivered, or null until the first message.
        /// </summary>
        public string Country;

        public CountryListener()
        {
            // Registering with Mediator.Instance lets the mediator find the attributed sink method
            // below on this object.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// The message key must match the one the party details form sends. The method is private
        /// and is reached only through the mediator.
        /// </summary>
        [MediatorMessageSink("Common.PartyCountryChangedMessage")]
        private void CountryChanged(string country)
        {
            Country = country;
        }
    }
}
