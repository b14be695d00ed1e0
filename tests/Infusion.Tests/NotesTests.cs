/*
 * Exercises the Infusion dialog view models for lookups, SMS templates, e-mail links and defaults,
 * queued e-mail, custom fields, notes and documents by driving their commands against the
 * in-memory store of the shared test session. Each test seeds Server.Store tables, builds a view
 * model, sets its bound values and runs a command through Run, queuing Visualizer actions
 * beforehand to play the user in any dialog that command opens. Results are read back from the
 * store, the view model, the MessageBox.Shown texts, or a MessageSink that listens on the mediator
 * for messages meant for the main window. Any dialog action or sink has to be queued or created
 * before the command runs, or the command finds nothing to act on or nothing receives its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Infusion.ViewModels.Helpers;
using Xunit;

namespace Infusion.Tests
{
    /// <summary>
    /// Covers the external-lookup dialog's code and description rules, and the SMS template
    /// dialog's field list and save.
    /// </summary>
    public class LookupTests : TestSession
    {
        public LookupTests()
        {
            // These tests build the lists they read: the company's start lists go first.
            Server.Store.Table<DOLookupExternal>().Clear();
        }

        /// <summary>
        /// Builds the lookup dialog with both validation flags on; the other lookups it is given
        /// become CurrentLookups, so no arguments give an empty list to check uniqueness against.
        /// </summary>
        private static AddEditLookupExternalViewModel NewLookupDialog(DOLookupExternal lookup, params DOLookupExternal[] others)
        {
            return new AddEditLookupExternalViewModel
            {
                CurrentLookupExternal = lookup,
                CurrentLookups = others.ToList(),
                ValidateCode = true,
                ValidateDescription = true
            };
        }

        [Fact]
        public void AddEditLookup_KeepsTheCodeInCapitalsAndTheDescription()
        {
            var lookup = new DOLookupExternal { Collection = LookupExternal.CustomerEmailLinks };
            var vm = NewLookupDialog(lookup);
            // Entered in lower case to show that the saved code comes out in capitals.
            vm.Code.DataValue = "nth";
            vm.Description.DataValue = "North";

            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("NTH", lookup.Code);
            Assert.Equal("North", lookup.Description);
        }

        [Fact]
        public void AddEditLookup_RefusesATakenCodeAndADuplicateDescription()
        {
            // The existing lookup goes both into the store table and into the dialog's
            // CurrentLookups, so the duplicate checks have it whichever source they read.
            var north = new DOLookupExternal { LookupID = 1, Collection = LookupExternal.CustomerEmailLinks, Code = "NTH", Description = "North" };
            Server.Store.Table<DOLookupExternal>().Add(north);
            var vm = NewLookupDialog(new DOLookupExternal { Collection = LookupExternal.CustomerEmailLinks }, north);

            // Lower-case input still clashes with the stored upper-case code, so the uniqueness
            // rule does not separate the two by case.
            vm.Code.DataValue = "nth";
            vm.Description.DataValue = "North";
            Assert.Equal("Code must be unique.", vm.Code.GetBrokenRules().Single().Description);
            Assert.False(vm.OKCommand.CanExecute(null));

            // A free code clears the code rule, but the duplicate description is not a field rule:
            // it is only caught when OK runs, which then returns null and shows the message.
            vm.Code.DataValue = "STH";
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("An item already exists with the entered description and cannot be saved.", MessageBox.Shown.Last());
        }

        [Fact]
        public void AddEditLookup_NeedsACodeAndADescriptionWhenTold()
        {
            // With both validation flags on, an empty lookup breaks exactly one rule on each
            // field.
            var vm = NewLookupDialog(new DOLookupExternal());
            Assert.Equal(new[] { "Code cannot be empty." }, vm.Code.GetBrokenRules().Select(r => r.Description));
            Assert.Equal(new[] { "Description cannot be empty." }, vm.Description.GetBrokenRules().Select(r => r.Description));

            // Without the validation flags the same empty lookup passes, so the empty-field rules
            // depend on those flags.
            var plain = new AddEditLookupExternalViewModel { CurrentLookupExternal = new DOLookupExternal() };
            Assert.True(plain.OKCommand.CanExecute(null));
        }

        [Fact]
        public void AddEditSmsTemplate_SavesTheTemplateWithTheFieldsOfItsType()
        {
            // Two template fields of different types are stored so the dialog's filter can be seen
            // to keep only the fields of the chosen type.
            var fields = Server.Store.Table<DOTemplateField>();
            fields.Add(new DOTemplateField { TemplateType = 1 });
            fields.Add(new DOTemplateField { TemplateType = 2 });
            var vm = new AddEditSmsTemplateViewModel { TemplateType = (TemplateTypes)1 };
            Assert.Single(vm.TemplateFields);
            // OK stays shut until the template has a description.
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.CurrentTemplate.Description = "Your invoice is ready";
            Run(vm, vm.OKCommand);
            var saved = Server.Store.Table<InfusionServer.SmsTemplate>().Single();
            Assert.Equal((TemplateTypes)1, saved.TemplateType);
            Assert.Equal("Your invoice is ready", saved.Template.Description);
            // Saving the template adds no external lookup rows, since the constructor cleared that
            // table first.
            Assert.Empty(Server.Store.Table<DOLookupExternal>());
        }
    }

    /// <summary>
    /// Covers the e-mail link list and its add dialog, e-mail defaults per document kind, recipient
    /// editing, purge and hold dialogs, and sending the queue.
    /// </summary>
    public class EmailTests : TestSession
    {
        public EmailTests()
        {
            // These tests build the lists they read: the company's start lists go first.
            Server.Store.Table<DOLookupExternal>().Clear();
        }

        /// <summary>
        /// Set only by GivenACustomerWithAContact, which each email-link test calls before building
        /// the list view model.
        /// </summary>
        private DOCustomer _customer;

        /// <summary>
        /// Customer 7's own contact detail holds only a business address, while associated contact
        /// 5 holds both a personal and a business address, which lets tests pick either.
        /// </summary>
        private void GivenACustomerWithAContact()
        {
            _customer = new DOCustomer { CustomerID = 7, ContactDetail = new DOContactDetail { ContactDetailID = 70, EmailBusiness = "office@example.com" } };
            var types = Server.Store.Table<DOLookupInternal>();
            // Member 0 is a placeholder type; the list view model is expected to leave it out of
            // the types it offers.
            types.Add(new DOLookupInternal { Collection = LookupInternal.CustomerEmailContactTypes, Member = 0, Description = "(none)" });
            types.Add(new DOLookupInternal { Collection = LookupInternal.CustomerEmailContactTypes, Member = 1, Description = "Invoices" });
            types.Add(new DOLookupInternal { Collection = LookupInternal.CustomerEmailContactTypes, Member = 2, Description = "Statements" });
            Server.Store.Table<DOAssociatedContact>().Add(new DOAssociatedContact
            {
                AssociatedContactID = 5, AssociatedContactType = AssociatedContactType.Customer, EntityID = 7, ContactDetailID = 50,
                ContactDetailObject = new DOContactDetail { ContactDetailID = 50, EmailPersonal = "jo@example.com", EmailBusiness = "jo@work.example.com" }
            });
        }

        /// <summary>
        /// Queues one scripted user turn for the next add-email-link dialog; Single throws if the
        /// contact ID or type member is not among the dialog's choices, so a wrong pick fails
        /// loudly instead of silently picking nothing.
        /// </summary>
        private static void UserPicks(int contactID, EmailToUse emailToUse, int emailType)
        {
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (AddEmailLinkViewModel)state;
                dialog.SelectedAssociatedContact = dialog.AssociatedContacts.Single(c => c.AssociatedContactID == contactID);
                dialog.EmailToUse = emailToUse;
                dialog.SelectedEmailType = dialog.EmailLinkTypes.Single(t => t.Member == emailType);
            });
        }

        [Fact]
        public void EmailLinks_AddLinksTheChosenContactAndKeepsTheCustomersOwnAsAContact()
        {
            GivenACustomerWithAContact();
            var vm = new EmailLinksViewModel(_customer, AssociatedContactType.Customer);
            // Only members 1 and 2 are offered; the "(none)" member 0 is dropped.
            Assert.Equal(new[] { 1, 2 }, vm.EmailLinkTypes.Select(t => t.Member));
            UserPicks(5, EmailToUse.Business, 2);

            Run(vm, vm.AddEmailContactCommand);

            Assert.Equal("Common.AddEmailLinkView", Visualizer.Opened.Single().Key);
            var saved = Server.Store.Table<DOLookupExternal>().Single();
            // The link is stored as an external lookup: the description carries customer 7, the
            // first custom field contact 5, the second the type member 2, and the code is expected
            // to be "1" with the business address chosen.
            Assert.Equal(new[] { "7", "5", "2", "1" }, new[] { saved.Description, saved.CustomField1, saved.CustomField2, saved.Code });
            Assert.Equal(5, vm.SelectedEmailLink.AssociatedContact.AssociatedContactID);
            // Adding a link also stores the customer's own contact detail 70 as an associated
            // contact of entity 7.
            Assert.Contains(Server.Store.Table<DOAssociatedContact>(), c => c.ContactDetailID == 70 && c.EntityID == 7);
        }

        [Fact]
        public void EmailLinks_EditSavesTheNewChoices()
        {
            GivenACustomerWithAContact();
            // Queued before the view model exists; it is only taken up when the add command opens
            // its dialog.
            UserPicks(5, EmailToUse.Personal, 1);
            var vm = new EmailLinksViewModel(_customer, AssociatedContactType.Customer);
            Run(vm, vm.AddEmailContactCommand);

            // A second turn is queued for the edit dialog, switching to the business address and
            // type 2.
            UserPicks(5, EmailToUse.Business, 2);
            Run(vm, vm.EditEmailContactCommand);

            // The edit rewrites the one stored row instead of adding another, so Single still
            // holds.
            var saved = Server.Store.Table<DOLookupExternal>().Single();
            Assert.Equal(new[] { "2", "1" }, new[] { saved.CustomField2, saved.Code });
            Assert.Equal(EmailToUse.Business, vm.SelectedEmailLink.EmailToUseType);
        }

        [Fact]
        public void EmailLinks_DeleteRemovesTheLink()
        {
            GivenACustomerWithAContact();
            UserPicks(5, EmailToUse.Personal, 1);
            var vm = new EmailLinksViewModel(_customer, AssociatedContactType.Customer);
            Run(vm, vm.AddEmailContactCommand);

            Run(vm, vm.DeleteEmailContactCommand);

            Assert.Empty(Server.Store.Table<DOLookupExternal>());
            Assert.Empty(vm.EmailLinks);
        }

        [Fact]
        public void EmailLinks_WithoutAContactThatHasAnAddress_SaysSo()
        {
            // The customer's contact detail has no addresses and no associated contacts are
            // stored, so there is nothing to link.
            var customer = new DOCustomer { CustomerID = 8, ContactDetail = new DOContactDetail { ContactDetailID = 80 } };
            var vm = new EmailLinksViewModel(customer, AssociatedContactType.Customer);

            Run(vm, vm.AddEmailContactCommand);

            Assert.Equal("No contacts with email addresses exist.", MessageBox.Shown.Single());
            // The message is shown instead of the dialog, so no view opens.
            Assert.Empty(Visualizer.Opened);
        }

        [Fact]
        public void AddEmailLink_UsesThePersonalAddressFirstAndNeedsAContact()
        {
            // With no contact selected OK cannot run.
            var vm = new AddEmailLinkViewModel(AssociatedContactType.Customer, 7);
            Assert.False(vm.OKCommand.CanExecute(null));

            // A contact with only a business address forces the business choice and disables the
            // radio buttons, as there is nothing else to pick.
            vm.SelectedAssociatedContact = new DOAssociatedContact { ContactDetailObject = new DOContactDetail { EmailBusiness = "b@example.com" } };
            Assert.Equal(EmailToUse.Business, vm.EmailToUse);
            Assert.False(vm.IsRadioButtonsEnabled);

            // With both addresses present the personal one is chosen first and the user may
            // switch.
            vm.SelectedAssociatedContact = new DOAssociatedContact { ContactDetailObject = new DOContactDetail { EmailPersonal = "p@example.com", EmailBusiness = "b@example.com" } };
            Assert.Equal(EmailToUse.Personal, vm.EmailToUse);
            Assert.True(vm.IsRadioButtonsEnabled);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void EmailDefaults_ShowsTheSavedSettingsAndSavesTheSender()
        {
            // Settings are stored per document type; kind 2 in the view model matches document
            // type 2 in the table.
            Server.Store.Table<DOEmailMessage>().Add(new DOEmailMessage { DocumentType = 2, SendersEmail = "accounts@example.com", IsSendBCC = true });
            var vm = new EmailDefaultsViewModel { EmailLinkType = (EmailLinkTypes)2 };
            Assert.True(vm.IsBccChecked);
            Assert.Equal("accounts@example.com", vm.SendersEmail.DataValue);

            // A text that is not an address keeps OK shut.
            vm.SendersEmail.DataValue = "not an address";
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.SendersEmail.DataValue = "sales@example.com";
            Assert.Equal(true, Run(vm, vm.OKCommand));
            // OK alone is followed here by SaveMessage, and only after that call does the stored
            // sender change.
            vm.SaveMessage();
            Assert.Equal("sales@example.com", Server.Store.Table<DOEmailMessage>().Single().SendersEmail);
        }

        [Fact]
        public void EmailDefaults_OfAKindNeverSet_StartsEmptyAndNeedsASender()
        {
            // No message exists for kind 3, so a new one is made with that document type and no
            // sender, which keeps OK shut.
            var vm = new EmailDefaultsViewModel { EmailLinkType = (EmailLinkTypes)3 };

            Assert.Equal(3, vm.SelectedMessage.DocumentType);
            Assert.Null(vm.SendersEmail.DataValue);
            Assert.False(vm.OKCommand.CanExecute(null));
        }

        [Fact]
        public void EmailDefaults_SwitchingToAKindNeverSet_DropsTheOtherKindsSender()
        {
            Server.Store.Table<DOEmailMessage>().Add(new DOEmailMessage { DocumentType = 2, SendersEmail = "accounts@example.com" });
            var vm = new EmailDefaultsViewModel { EmailLinkType = (EmailLinkTypes)2 };
            // Switching kinds must not carry the first kind's sender over to a kind that has none
            // stored.
            vm.EmailLinkType = (EmailLinkTypes)3;

            Assert.Null(vm.SendersEmail.DataValue);
            Assert.False(vm.OKCommand.CanExecute(null));
        }

        [Fact]
        public void EmailEditDetail_TakesAValidAddress()
        {
            var email = new DOEmail { RecipientEmail = "old@example.com" };
            var vm = new EmailEditDetailViewModel(email);

            // A domain with no part after a dot is refused.
            vm.RecipientEmail.DataValue = "new@example";
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.RecipientEmail.DataValue = "new@example.com";
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("new@example.com", email.RecipientEmail);
        }

        [Fact]
        public void EmailPurgeDate_NeedsADate()
        {
            var vm = new EmailPurgeDateViewModel();
            Assert.False(vm.OKCommand.CanExecute(null));

            // Any date opens OK.
            vm.BeforeDate = new DateTime(2026, 6, 30);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void HoldQueuedEmailRange_NeedsHoldOrReleaseChosen()
        {
            // Setting the start date enables the end date; with both set, hold and release become
            // available.
            var vm = new HoldQueuedEmailRangeViewModel { FromDate = new DateTime(2026, 6, 1) };
            Assert.True(vm.IsToDateEnabled);
            vm.ToDate = new DateTime(2026, 6, 30);
            Assert.True(vm.IsHoldEnabled && vm.IsUnHoldEnabled);
            // Neither hold nor release is chosen yet, so OK stays shut.
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.UnHold = true;
            // Hold and release exclude each other: choosing hold clears release.
            vm.Hold = true;
            Assert.False(vm.UnHold);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        /// <remarks>
        /// The queue screen and the main window's auto-send cannot be built under Mono (Dispatcher.BeginInvoke, WPF): this
        /// sends each tagged e-mail the queue lists through the client call their Email command and timer make.
        /// </remarks>
        [Fact]
        public void QueuedEmails_AreRefusedWithoutMailSettings_ThenSentIntoTheMailFolderFromTheDefaultSenderOfTheirDocument_AHeldOneStaysQueued()
        {
            var queue = Server.Store.Table<DOEmail>();
            // A fresh random recipient makes this run's sent message the only file in the mail
            // folder that contains it, so the Single lookup below cannot match a file left by
            // another run.
            queue.Add(new DOEmail { EmailID = 1, RecipientEmail = Guid.NewGuid().ToString("N") + "@example.com", DocAuditNumber = 11, DocumentType = 1, IsTagged = true });
            // This e-mail is tagged but held, so sending it must leave it in the queue.
            queue.Add(new DOEmail { EmailID = 2, RecipientEmail = "held@example.com", IsHeld = true, IsTagged = true });
            var common = Session.CurrentClientHelper.ClientCommon;
            // Before a mail host and sender are set, sending is refused with a validation error.
            var refused = Assert.Throws<Infusion.CommonUtilities.Exceptions.ValidationException>(() => common.SendQueuedEmail(common.GetQueuedEmails()[0]));
            Assert.Contains("the outgoing mail server and sender address have not been set up", refused.Message);

            // The session already holds exactly one settings row; it is changed in place.
            var settings = Server.Store.Table<DOApplicationSettingContext>().Single();
            settings.Email_OutgoingMailHost = "mail.example.com";
            settings.Email_OutgoingMailFrom = "accounts@example.com";
            // Defaults for document kind 1 match the first e-mail's document type, so its From and
            // Bcc come from this sender.
            var defaults = new EmailDefaultsViewModel { EmailLinkType = (EmailLinkTypes)1, IsBccChecked = true };
            defaults.SendersEmail.DataValue = "invoices@firm.example";
            Run(defaults, defaults.OKCommand);
            defaults.SaveMessage();
            // Each tagged e-mail is sent, the held one included, to show that sending skips it.
            foreach (DOEmail email in common.GetQueuedEmails().Where(e => e.IsTagged))
                common.SendQueuedEmail(email);

            // The queue listing drops the sent e-mail while the table still holds both rows, so
            // sending marks an e-mail rather than deleting it.
            Assert.Equal(new[] { 2 }, common.GetQueuedEmails().Select(e => e.EmailID));
            Assert.Equal(new[] { 1, 2 }, queue.Select(e => e.EmailID));
            string sent = System.IO.Directory.GetFiles(InfusionServer.BFCommon.MailFolder).Select(System.IO.File.ReadAllText).Single(f => f.Contains(queue[0].RecipientEmail));
            Assert.Contains("From: invoices@firm.example", sent);
            Assert.Contains("Bcc: invoices@firm.example", sent);
        }
    }

    /// <summary>
    /// Covers custom field values, the lookup-value editor and the field setup dialog.
    /// </summary>
    public class CustomFieldTests : TestSession
    {
        [Fact]
        public void EntityCustomFields_TakeAValueFromTheLookupValues_AndSaveTheChangedValues()
        {
            Server.Store.Table<DOCustomField>().Add(new DOCustomField
            {
                CustomFieldID = 1, Entity = InfusionEntity.Product, FieldDisplayName = "Colour", FieldType = CustomFieldType.Lookup, LookupValues = "Red,Blue"
            });
            // The value refers to field 1 by ID only; the field's lookup values come from the
            // stored row.
            var vm = new EntityCustomFieldViewModel(InfusionEntity.Product) { EntityID = 9 };
            vm.CustomFields = new ObservableCollectionWrapper<DOCustomFieldValue>(new List<DOCustomFieldValue>
            {
                new DOCustomFieldValue { EntityID = 9, CustomField = new DOCustomField { CustomFieldID = 1 } }
            });
            // The scripted user deletes "Red" in the lookup editor, leaving "Blue" as the only
            // value.
            Visualizer.Actions.Enqueue(state =>
            {
                var dialog = (ManageCustomFieldLookupViewModel)state;
                dialog.SelectedItem = "Red";
                dialog.DeleteValueCommand.Execute(null);
            });

            // The value to manage is passed as the command parameter.
            Run(vm, vm.ManageLookupValuesCommand, vm.CustomFields[0]);

            // The value is taken from the remaining lookup values, and the trimmed list is written
            // back to the stored field.
            Assert.Equal("Blue", vm.CustomFields[0].Value);
            Assert.Equal("Blue", Server.Store.Table<DOCustomField>().Single().LookupValues);
        }

        [Fact]
        public void ManageCustomFieldLookup_AddsAndEditsValues()
        {
            var field = new DOCustomField { LookupValues = "Red,Blue" };
            var vm = new ManageCustomFieldLookupViewModel { CustomField = field };
            // Delete needs a selected value, and none is selected yet.
            Assert.False(vm.DeleteValueCommand.CanExecute(null));

            Visualizer.Actions.Enqueue(state => ((EnterDescriptionViewModel)state).Description.DataValue = "Green");
            Run(vm, vm.AddValueCommand);
            vm.SelectedItem = "Red";
            Visualizer.Actions.Enqueue(state => ((EnterDescriptionViewModel)state).Description.DataValue = "Crimson");
            // Editing "Red" into "Crimson" removes the old value and appends the new one, so from
            // "Red,Blue" plus "Green" the list becomes "Blue,Green,Crimson" rather than keeping
            // the original position.
            Run(vm, vm.EditValueCommand);

            Assert.Equal("Blue,Green,Crimson", field.LookupValues);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void ManageCustomField_NeedsANameAndKeepsIt()
        {
            // An empty name keeps OK shut until a name is entered.
            var field = new DOCustomField { FieldDisplayName = "" };
            var vm = new ManageCustomFieldViewModel { CustomFields = new List<DOCustomField> { field }, CustomField = field };
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.FieldDisplayName.DataValue = "Size";
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal("Size", field.FieldDisplayName);
        }

        [Fact]
        public void ManageCustomField_ShowsAtMostTenOnLists()
        {
            // Eleven fields all shown on lists, one more than the limit of ten.
            var fields = Enumerable.Range(1, 11).Select(i => new DOCustomField { CustomFieldID = i, FieldDisplayName = "F" + i, ShowOnLists = true }).ToList();
            var vm = new ManageCustomFieldViewModel { CustomFields = fields, CustomField = fields.Last() };

            // Turning on the eleventh is refused: its flag is cleared and the limit message is
            // shown.
            Run(vm, vm.ShowOnListsCommand);

            Assert.False(fields.Last().ShowOnLists);
            Assert.StartsWith("Up to 10 custom fields can be shown on list screens.", MessageBox.Shown.Single());
        }

        [Fact]
        public void ManageCustomField_OtherThanALookup_DropsTheLookupValues()
        {
            var field = new DOCustomField { FieldType = CustomFieldType.Lookup, HasLookup = true, LookupValues = "Red,Blue" };
            var vm = new ManageCustomFieldViewModel { CustomField = field };

            // Leaving the lookup type clears the lookup flag and empties the values instead of
            // leaving stale ones behind.
            vm.FieldType = CustomFieldType.Text;

            Assert.False(field.HasLookup);
            Assert.Equal(string.Empty, field.LookupValues);
        }

        [Fact]
        public void ManageCustomField_AsksTheMainWindowToManageTheLookupValues()
        {
            var field = new DOCustomField();
            var vm = new ManageCustomFieldViewModel { CustomField = field };
            // Created before the command so its mediator registration is in place when the message
            // is sent.
            var mainWindow = new MessageSink();

            Run(vm, vm.ManageLookupValuesCommand);

            Assert.Same(field, mainWindow.Received);
        }

        [Fact]
        public void ManageCustomField_TheNameBoxAndOKRefuseTheNameOfAnotherField_TheScreenAnEmptyName()
        {
            var other = new DOCustomField { CustomFieldID = 1, FieldDisplayName = "Colour" };
            var field = new DOCustomField { CustomFieldID = 2, FieldDisplayName = "" };
            var vm = new ManageCustomFieldViewModel { CustomFields = new List<DOCustomField> { other, field }, CustomField = field };
            // The empty name is reported by the screen's own rules, not the name box.
            Assert.Equal(new[] { "Field name cannot be empty." }, vm.GetBrokenRules().Select(r => r.Description));

            vm.FieldDisplayName.DataValue = "Colour";
            // A name taken by another field is reported on the name box, while the screen's rules
            // no longer complain.
            Assert.Equal(new[] { "Field name must be unique." }, vm.FieldDisplayName.GetBrokenRules().Select(r => r.Description));
            Assert.Empty(vm.GetBrokenRules());
            // OK stays shut, so the setup screen, which saves what OK closes with, never saves the duplicate.
            Assert.False(vm.OKCommand.CanExecute(null));
        }
    }

    /// <summary>
    /// Covers note deletion rights, note and image dialogs, and opening stored documents.
    /// </summary>
    public class NoteAndResourceTests : TestSession
    {
        [Fact]
        public void ManageNote_ClosesWithTheNote_AndLetsItsWriterOrAnAdministratorDeleteIt()
        {
            // Creator 2 is someone else, and a non-administrator may not delete their note.
            var vm = new ManageNoteViewModel { Note = new DONoteValue { CreatedBy = 2 } };
            Assert.False(vm.CanDeleteEnabled);
            Session.CurrentUserSession.User.IsSysAdmin = true;
            Assert.True(vm.CanDeleteEnabled);

            // Administrator rights are cleared again so the next check shows the writer's own
            // right to delete, with creator 1 as the session's user.
            Session.CurrentUserSession.User.IsSysAdmin = false;
            vm.Note = new DONoteValue { CreatedBy = 1 };
            Assert.True(vm.CanDeleteEnabled);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void AddEditStandardNote_ClosesWithTheNote()
        {
            var vm = new AddEditStandardNoteViewModel { Note = new DONoteValue { Data = "Paid in cash" } };
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void ImageSelect_ClosesWithTheImages()
        {
            var vm = new ImageSelectViewModel();
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void OpenDocument_FetchesItsDataAndHandsItToTheMainWindow()
        {
            // The server holds the file's bytes; the selected document carries only its ID.
            Server.Store.Table<DOResource>().Add(new DOResource { ResourceID = 3, FileLocation = "manual.pdf", OriginalData = new byte[] { 1, 2, 3 } });
            var vm = new DocumentsViewModel(InfusionEntity.Staff) { SelectedDocument = new DOResource { ResourceID = 3 } };
            var mainWindow = new MessageSink();

            Run(vm, vm.OpenDocumentCommand);

            // The main window gets the server's copy with its data, and the selected document is
            // filled in from it.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((DOResource)mainWindow.Received).OriginalData);
            Assert.Equal("manual.pdf", vm.SelectedDocument.FileLocation);
        }

        [Fact]
        public void OpenDocument_ThatTheServerNoLongerHas_SaysSo()
        {
            // No resource 4 is stored, so opening it shows a message and sends nothing to the main
            // window.
            var vm = new DocumentsViewModel(InfusionEntity.Staff) { SelectedDocument = new DOResource { ResourceID = 4 } };
            var mainWindow = new MessageSink();

            Run(vm, vm.OpenDocumentCommand);

            Assert.Equal("The server has no resource 4.", MessageBox.Shown.Single());
            Assert.Null(mainWindow.Received);
        }
    }

    /// <summary>Stands where MainWindowViewModel sinks the messages these screens send it.</summary>
    public class MessageSink
    {
        /// <summary>
        /// Holds the payload of the last message received by either sink method; null until one
        /// arrives.
        /// </summary>
        public object Received;

        public MessageSink()
        {
            // Registering lets the mediator call the attributed private methods below when their
            // message keys are sent.
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// Receives the resource the documents screen asks the main window to open.
        /// </summary>
        [MediatorMessageSink("Common.OpenDocumentMessage")]
        private void OpenDocument(DOResource document)
        {
            Received = document;
        }

        /// <summary>
        /// Receives the custom field whose lookup values the setup screen asks the main window to
        /// manage.
        /// </summary>
        [MediatorMessageSink("Common.CustomFieldLookupValueMessage")]
        private void ManageCustomFieldLookupValues(DOCustomField customField)
        {
            Received = customField;
        }
    }
}
