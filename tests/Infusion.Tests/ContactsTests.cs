/*
 * Tests for the contact screens, which add, edit, delete and list a customer's associated contacts
 * against the test session's in-memory server store. Each test puts rows into the store, builds
 * the view model for one contact type and one customer, and runs its commands through `Run`.
 * Dialog input and message box answers are queued up front: `EnterEmail` queues the contact
 * dialog's input, and `MessageBox.Answers` holds Yes/No replies. The assertions then check both
 * the stored rows and the view model's list and selection.
 */
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class ContactsTests : TestSession
    {
        /// <summary>
        /// Every test uses this customer, so its CustomerID 7 is the EntityID the saved contacts
        /// carry and the EntityID the seeded rows use.
        /// </summary>
        private static readonly DOCustomer Customer = new DOCustomer { CustomerID = 7 };

        /// <summary>
        /// Queues a callback that takes the dialog view model, casts it to the add/edit contact
        /// dialog, sets the business email and executes OK. It must be queued before the command
        /// that opens the dialog runs. The cast throws if a different dialog is handed to it.
        /// </summary>
        private static void EnterEmail(string email)
        {
            Visualizer.Actions.Enqueue(d =>
            {
                var dialog = (AddEditAssociatedContactViewModel)d;
                dialog.EmailBusiness.DataValue = email;
                dialog.OKCommand.Execute(null);
            });
        }

        [Fact]
        public void ManageContact_Add_SavesTheContactOfTheRecord_InTheCustomersList()
        {
            // The store starts with no contacts, so the one added is the only row and the
            // assertions can use Single.
            var vm = new ManageContactViewModel(AssociatedContactType.CustomerContact, Customer);
            EnterEmail("jo@example.com");
            Run(vm, vm.AddAssociatedContactCommand);

            var saved = Server.Store.Table<DOAssociatedContact>().Single();
            Assert.Equal(new object[] { 7, AssociatedContactType.CustomerContact, "jo@example.com" },
                new object[] { saved.EntityID, saved.AssociatedContactType, saved.ContactDetailObject.EmailBusiness });
            // The new contact gets ID 1 from an empty table, and the list is expected to hold it
            // after the add.
            Assert.Equal(1, vm.AssociatedContacts.Single().AssociatedContactID);
        }

        [Fact]
        public void ManageContact_Delete_AfterAYes_MarksTheContactDeleted()
        {
            var contacts = Server.Store.Table<DOAssociatedContact>();
            contacts.Add(new DOAssociatedContact { AssociatedContactID = 1, AssociatedContactType = AssociatedContactType.Supplier, EntityID = 7, ContactDetailObject = new DOContactDetail() });
            var vm = new ManageContactViewModel(AssociatedContactType.Supplier, Customer);

            // With No, the contact must stay as it was. The second delete has no queued answer and
            // is expected to go ahead.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.DeleteAssociatedContactCommand);
            Assert.False(contacts.Single().IsDeleted);

            Run(vm, vm.DeleteAssociatedContactCommand);
            Assert.True(contacts.Single().IsDeleted);
            // The contact's detail record is expected to be flagged deleted along with the
            // contact.
            Assert.True(contacts.Single().ContactDetailObject.IsDeleted);
            // The client query asks for type Supplier and entity 7 with the last argument false,
            // and is expected to return nothing once the only contact is deleted.
            Assert.Empty(Session.CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType.Supplier, 7, false));
        }

        [Fact]
        public void ManageContact_IncludeInactive_ListsTheContactsAgain()
        {
            Server.Store.Table<DOAssociatedContact>().Add(new DOAssociatedContact { AssociatedContactID = 1, AssociatedContactType = AssociatedContactType.Supplier, EntityID = 7, ContactDetailObject = new DOContactDetail() });
            var vm = new ManageContactViewModel(AssociatedContactType.Supplier, Customer);

            // Setting the flag is expected to load the list again, and the contact, which is not
            // deleted, still appears.
            vm.IncludeInactive = true;

            Assert.Equal(1, vm.AssociatedContacts.Single().AssociatedContactID);
        }

        [Fact]
        public void ManageContact_Delete_LeavesTheListWithoutTheContact()
        {
            Server.Store.Table<DOAssociatedContact>().Add(new DOAssociatedContact { AssociatedContactID = 1, AssociatedContactType = AssociatedContactType.Supplier, EntityID = 7, ContactDetailObject = new DOContactDetail() });
            var vm = new ManageContactViewModel(AssociatedContactType.Supplier, Customer);
            MessageBox.Answers.Enqueue(CustomDialogResults.Yes);

            Run(vm, vm.DeleteAssociatedContactCommand);

            Assert.Empty(vm.AssociatedContacts);
            // Once the deleted contact is gone from the list, no selection is expected to remain.
            Assert.Null(vm.SelectedAssociatedContact);
        }

        [Fact]
        public void DeliveryAddresses_Add_SavesTheAddress_TheFirstIsTheDefault()
        {
            // This is the delivery address view model, not the contact one used above; it takes
            // the same add command and dialog.
            var vm = new ManageAssociatedContactViewModel(AssociatedContactType.CustomerDeliveryAddress, Customer);
            EnterEmail("depot@example.com");
            Run(vm, vm.AddAssociatedContactCommand);

            var saved = Server.Store.Table<DOAssociatedContact>().Single();
            Assert.Equal(AssociatedContactType.CustomerDeliveryAddress, saved.AssociatedContactType);
            // The first address added is expected to become the selection.
            Assert.Same(vm.AssociatedContacts.Single(), vm.SelectedAssociatedContact);
            // With only one address, that address is expected to be the default.
            Assert.True(vm.DefaultDeliveryAddress.ContactDetailObject.IsDefault);
        }

        [Fact]
        public void DeliveryAddresses_Edit_SavesTheChangedAddressInPlace()
        {
            Server.Store.Table<DOAssociatedContact>().Add(new DOAssociatedContact { AssociatedContactID = 1, AssociatedContactType = AssociatedContactType.CustomerDeliveryAddress, EntityID = 7, ContactDetailObject = new DOContactDetail() });
            var vm = new ManageAssociatedContactViewModel(AssociatedContactType.CustomerDeliveryAddress, Customer);
            // The edit command works on the selection, so an item must be selected before it runs.
            vm.SelectedAssociatedContact = vm.AssociatedContacts.Single();
            EnterEmail("yard@example.com");
            Run(vm, vm.EditAssociatedContactCommand);

            // Single shows the edit changed the existing row and did not add a second one.
            Assert.Equal("yard@example.com", Server.Store.Table<DOAssociatedContact>().Single().ContactDetailObject.EmailBusiness);
            Assert.Equal("yard@example.com", vm.SelectedAssociatedContact.ContactDetailObject.EmailBusiness);
        }
    }
}
