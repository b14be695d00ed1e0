/*
 * Exercises the staff screens' view models against the test session's in-memory server store. Each
 * test seeds DOStaffMember rows with the Staff helper, then drives a view model or the ClientStaff
 * calls the screen would make, and checks both the view model and the stored rows.
 * SearchStaffViewModel is built inside AwaitBackground so its first search has finished before
 * MatchedStaff is read. Confirmation prompts take their answers from the MessageBox.Answers queue
 * and are read back from MessageBox.Shown, so the order of queued answers decides each outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    public class StaffMembersTests : TestSession
    {
        /// <summary>
        /// Puts the member straight into the server's table and returns that same instance, with
        /// LastName fixed to Smith. A test can attach a User or EmergencyContacts to the returned
        /// object after the call, and the stored row carries them because the table holds this
        /// reference.
        /// </summary>
        private DOStaffMember Staff(int id, string code, string firstName, bool isActive = true)
        {
            var staff = new DOStaffMember
            {
                StaffMemberID = id, StaffCode = code, IsActive = isActive,
                ContactDetail = new DOContactDetail { FirstName = firstName, LastName = "Smith" }
            };
            Server.Store.Table<DOStaffMember>().Add(staff);
            return staff;
        }

        [Fact]
        public void SearchStaff_ListsTheActiveStaffMembers()
        {
            Staff(1, "ANN", "Ann");
            // BOB is stored as inactive, so the search below shows that inactive members are
            // filtered out.
            Staff(2, "BOB", "Bob", isActive: false);
            SearchStaffViewModel vm = null;
            AwaitBackground(() => vm = new SearchStaffViewModel());

            // Joining code and first name checks both the filtering and the fields the result rows
            // carry. Only "ANN:Ann" is left once BOB is excluded.
            Assert.Equal(new[] { "ANN:Ann" }, vm.MatchedStaff.Select(s => s.StaffCode + ":" + s.FirstName));
        }

        [Fact]
        public void DeleteStaffMember_AfterAYes_MarksTheMemberAndItsUserDeleted()
        {
            var ann = Staff(1, "ANN", "Ann");
            // The user is attached after the member is added, so it reaches the stored row through
            // the shared reference. The assertion on saved.User.IsDeleted depends on this.
            ann.User = new DOUser { UserID = 9, Username = "ANN" };
            SearchStaffViewModel vm = null;
            AwaitBackground(() => vm = new SearchStaffViewModel());
            vm.SelectedStaffResult = vm.MatchedStaff.Single();

            // The first run is answered No and must leave the stored member undeleted.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteStaffMemberCommand);
            Assert.False(Server.Store.Table<DOStaffMember>().Single().IsDeleted);

            // Nothing is queued for this run, and the member is deleted, so this test takes an
            // empty answer queue as the Yes case.
            Run(vm, vm.DeleteStaffMemberCommand);
            // The prompt is built from the staff code, first name and the last name Smith that the
            // Staff helper set.
            Assert.Equal("Are you sure you want to delete the staff member ANN - Ann Smith?", MessageBox.Shown.Last());
            var saved = Server.Store.Table<DOStaffMember>().Single();
            Assert.True(saved.IsDeleted);
            Assert.False(saved.IsActive);
            Assert.True(saved.User.IsDeleted);
            // The deleted member is not returned even with both search flags set to true.
            Assert.Empty(Session.CurrentClientHelper.ClientStaff.SearchStaffMembers(true, true));
        }

        [Fact]
        public void EmergencyContact_OkKeepsWhatWasEnteredInTheContact()
        {
            // The contact is created for staff member 1 through the client; no stored member is
            // needed.
            var contact = Session.CurrentClientHelper.ClientStaff.CreateStaffEmergencyContact(1);
            // The dialog edits contact.ContactDetail itself, so the assertion below can read the
            // entered values back from the contact.
            var vm = new ManageStaffEmergencyContactViewModel { CurrentContactDetail = contact.ContactDetail };
            vm.CurrentViewMode = ViewMode.Add;
            vm.PartyDetailVM.FirstName.DataValue = "Jo";
            vm.PartyDetailVM.Relationship.DataValue = "Sister";

            // OK must close with true before EndEdit runs. The entered first name and relationship
            // are then found on the contact's detail.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            vm.EndEdit();
            Assert.Equal(new[] { "Jo", "Sister" }, new[] { contact.ContactDetail.FirstName, contact.ContactDetail.Relationship });
        }

        [Fact]
        public void EmergencyContacts_EditedAndAddedButTheMemberNotSaved_LeaveTheStoredMember()
        {
            Staff(1, "ANN", "Ann").EmergencyContacts = new List<DOStaffEmergencyContact> { new DOStaffEmergencyContact { ContactDetail = new DOContactDetail { FirstName = "Jo" } } };
            // The staff screen (WPF, followed through the code) edits the fetched member's contacts in this dialog and adds new ones to its list.
            var member = Session.CurrentClientHelper.ClientStaff.GetStaffMember(1);
            // The dialog edits the contact of the member fetched through GetStaffMember, not the
            // stored one seeded above.
            var vm = new ManageStaffEmergencyContactViewModel { CurrentContactDetail = member.EmergencyContacts[0].ContactDetail };
            vm.CurrentViewMode = ViewMode.Edit;
            vm.PartyDetailVM.FirstName.DataValue = "Jill";
            Assert.Equal(true, Run(vm, vm.OKCommand));
            vm.EndEdit();
            // A new contact is added to the fetched member's list and never saved.
            member.EmergencyContacts.Add(Session.CurrentClientHelper.ClientStaff.CreateStaffEmergencyContact(1));

            Assert.Equal("Jill", member.EmergencyContacts[0].ContactDetail.FirstName);
            // The stored member still has exactly one contact, named Jo. Neither the edit to Jill
            // nor the added contact reached the store without a save, so GetStaffMember returned
            // an object separate from the stored row.
            Assert.Equal("Jo", Server.Store.Table<DOStaffMember>().Single().EmergencyContacts.Single().ContactDetail.FirstName);
        }

        [Fact]
        public void Image_AddedAndSaved_ComesBackWhenTheMemberIsReopened()
        {
            Staff(1, "DEE", "Dee");
            var staff = Session.CurrentClientHelper.ClientStaff;
            // The staff screen (WPF, followed through the code): Add Image makes the resource; Save saves the member without
            // its thumbnails, then its new images.
            DOResource image = staff.CreateResource(ResourceType.Image, InfusionEntity.Staff);
            image.FileName = "dee.png";
            DOStaffMember member = staff.GetStaffMember(1);
            member.Thumbnails = null;
            staff.SaveStaffMember(member);
            // The image is saved against member id 1. When the member is fetched again, it comes
            // back in Thumbnails.
            CommonFunctions.SaveResources(new List<DOResource> { image }, 1, Session.CurrentClientHelper, false);

            Assert.Equal(new[] { "dee.png" }, staff.GetStaffMember(1).Thumbnails.Select(t => t.FileName));
        }
    }
}
