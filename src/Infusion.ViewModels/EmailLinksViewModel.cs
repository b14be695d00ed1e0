/*
 * Backs a list of a customer's email links. The constructor loads the links and, for the Customer
 * type, the link-type lookup values. Add, edit and delete each work through AddEmailLinkViewModel
 * or a confirmation box, write to the lookup-external store, and then reload EmailLinks from
 * CurrentClientHelper.ClientCommon instead of patching the collection in place. Because each
 * reload builds new objects, every command picks SelectedEmailLink again from the fresh list. Each
 * command catches its own exceptions, shows the message and logs it, so errors never reach the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class EmailLinksViewModel : InfViewModelBase
    {
        #region Fields
        /// <summary>
        /// Kept so that adding a link can read the customer's own ContactDetail when it checks for
        /// a primary associated contact.
        /// </summary>
        DOCustomer currentCustomer;
        private int _entityID;
        /// <summary>
        /// One PropertyChangedEventArgs is created per property and reused by its setter, so a
        /// notification does not allocate new args each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs _entityIDEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.EntityID);

        private AssociatedContactType _associatedContactType;
        public static readonly PropertyChangedEventArgs _associatedContactTypeEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.AssociatedContactType);

        private ObservableCollection<DOEmailLink> _emailLinks;
        public static readonly PropertyChangedEventArgs _emailLinksEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.EmailLinks);

        private ObservableCollection<DOLookupInternal> _emailLinkTypes;
        public static readonly PropertyChangedEventArgs _emailLinkTypesEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.EmailLinkTypes);

        private List<DOLookupInternal> _emailSentToTypes = null;
        public static readonly PropertyChangedEventArgs _emailSentToTypesEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.EmailSentToTypes);

        private DOEmailLink _selectedEmailLink;
        public static readonly PropertyChangedEventArgs _selectedEmailLinkEventArgs = InfObservableHelper.CreateArgs<EmailLinksViewModel>(x => x.SelectedEmailLink);


        #endregion //Fields

        #region Constructor

        public EmailLinksViewModel(DOCustomer customer, AssociatedContactType type)
        {
            // The commands are wired before any data loads. Edit and delete are enabled only while
            // SelectedEmailLink is set.
            this.AddEmailContactCommand = new SimpleCommand<object, object>(x => CanExecuteAddEmailContactCommand, x => ExecuteAddEmailContactCommand());
            this.DeleteEmailContactCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteEmailContactCommand, x => ExecuteDeleteEmailContactCommand());
            this.EditEmailContactCommand = new SimpleCommand<object, object>(x => CanExecuteEditEmailContactCommand, x => ExecuteEditEmailContactCommand());
            this.DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());

            this.EntityID = customer.CustomerID;
            this.AssociatedContactType = type;
            this.currentCustomer = customer;

            // Goes through the EmailLinks setter, so the loaded links are already sorted by link
            // type name.
            EmailLinks = new ObservableCollection<DOEmailLink>(CurrentClientHelper.ClientCommon.GetEmailLinksByEntityID(this.EntityID, this.AssociatedContactType));

            if (this.AssociatedContactType == Infusion.CommonUtilities.AssociatedContactType.Customer)
            {
                // Link types are loaded only for the Customer contact type, and the entry whose
                // Member is 0 is dropped. For any other type EmailLinkTypes stays null, and that
                // null is what the dialog receives.
                EmailLinkTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal
                            .CustomerEmailContactTypes).Where(x => x.Member != 0));
            }
        }

        #endregion //Constructor

        #region AddContact

        private bool CanExecuteAddEmailContactCommand { get { return true; } }
        public SimpleCommand<object, object> AddEmailContactCommand { get; private set; }
        /// <summary>
        /// Adding a link first makes sure the customer's own contact detail is offered as a
        /// contact. It then shows the dialog, saves the chosen link and reloads the list.
        /// </summary>
        private void ExecuteAddEmailContactCommand()
        {
            try
            {
                AddEmailLinkViewModel viewModel = new AddEmailLinkViewModel(AssociatedContactType, EntityID);

                //Populate all associatedcontact which have email address populated in contact details
                viewModel.AssociatedContacts = new ObservableCollection<DOAssociatedContact>(CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType, EntityID, false)
                                                                                                                             .Where(x => !string.IsNullOrWhiteSpace(x.ContactDetailObject.EmailPersonal) || !string.IsNullOrWhiteSpace(x.ContactDetailObject.EmailBusiness)).ToList());
                // The dialog shares this view model's collection instance rather than a copy.
                viewModel.EmailLinkTypes = this.EmailLinkTypes;

                //Check and insert a primary associated contact for the entity, if not exists
                if (viewModel.AssociatedContacts.Count != 0 && currentCustomer.ContactDetail != null)
                {
                    if (viewModel.AssociatedContacts.FirstOrDefault(x => x.ContactDetailID == currentCustomer.ContactDetail.ContactDetailID) == null)
                    {
                        // The qualified enum value Customer is used here, whatever this view
                        // model's AssociatedContactType is. The customer's contact detail is not
                        // checked for an email address.
                        DOAssociatedContact associatedContactObj = CurrentClientHelper.ClientCommon.CreateAssociatedContact(AssociatedContactType.Customer);

                        //Copy contact details to associatedcontact
                        associatedContactObj.EntityID = EntityID;
                        associatedContactObj.ContactDetailObject = currentCustomer.ContactDetail;
                        associatedContactObj.ContactDetailID = currentCustomer.ContactDetail.ContactDetailID;

                        // The new contact is saved before it is added to the dialog's list, so it
                        // has a stored record before it can be chosen and its AssociatedContactID
                        // used for the link.
                        CurrentClientHelper.ClientCommon.SaveAssociatedContact(associatedContactObj, true);
                        viewModel.AssociatedContacts.Add(associatedContactObj);
                    }
                }

                if (viewModel.AssociatedContacts.Count == 0)
                {
                    _messageBoxService.ShowInformation("No contacts with email addresses exist.");
                    CloseActivePopUpCommand.Execute(true);
                }
                else
                {
                    bool? result = _uiVisualizerService.ShowDialog("Common.AddEmailLinkView", viewModel);
                    // A null result (the dialog closed without a choice) is treated the same as
                    // false, and nothing is saved.
                    if (result.HasValue && result.Value)
                    {
                        DOEmailLink emailLink = new DOEmailLink();
                        emailLink.LookupExternal = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.CustomerEmailLinks);
                        emailLink.EntityID = EntityID;
                        emailLink.AssociatedContactID = viewModel.SelectedAssociatedContact.AssociatedContactID;
                        emailLink.EmailLinkType = (Infusion.CommonUtilities.EmailLinkTypes)viewModel.SelectedEmailType.Member;
                        emailLink.EmailToUseType = viewModel.EmailToUse;

                        // Only the LookupExternal record is passed to the save. The list is then
                        // read back from the store rather than adding emailLink locally.
                        CurrentClientHelper.ClientLookup.SaveLookupExternal(emailLink.LookupExternal, LookupExternal.CustomerEmailLinks);

                        EmailLinks = new ObservableCollection<DOEmailLink>(CurrentClientHelper.ClientCommon.GetEmailLinksByEntityID(this.EntityID, this.AssociatedContactType));
                        // This selects the last entry of the reloaded list as sorted by link type
                        // name in the EmailLinks setter. That entry is not necessarily the link
                        // that was just created.
                        SelectedEmailLink = EmailLinks[EmailLinks.Count - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion

        #region EditContact

        private bool CanExecuteEditEmailContactCommand { get { return SelectedEmailLink == null ? false : true; } }
        public SimpleCommand<object, object> EditEmailContactCommand { get; private set; }
        /// <summary>
        /// Opens the same dialog as adding, filled with the selected link's stored values, and
        /// writes the changed values back onto the selected link's existing lookup-external record.
        /// </summary>
        private void ExecuteEditEmailContactCommand()
        {
            try
            {
                AddEmailLinkViewModel viewModel = new AddEmailLinkViewModel(AssociatedContactType, EntityID);

                //Populate all associatedcontact which have email address populated in contact details
                viewModel.AssociatedContacts = new ObservableCollection<DOAssociatedContact>(CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType, EntityID, false)
                                                                                                .Where(x => !string.IsNullOrWhiteSpace(x.ContactDetailObject.EmailPersonal) || !string.IsNullOrWhiteSpace(x.ContactDetailObject.EmailBusiness)).ToList());

                viewModel.EmailLinkTypes = this.EmailLinkTypes;

                if (viewModel.AssociatedContacts.Count == 0)
                {
                    _messageBoxService.ShowInformation("No contacts with email addresses exist.");
                    this.CloseActivePopUpCommand.Execute(true);
                }
                else
                {
                    // The stored Code field holds the EmailToUse value as an integer string, and
                    // CustomField2 holds the link type's Member. Both are parsed back here to
                    // pre-select the dialog fields.
                    viewModel.SelectedAssociatedContact = viewModel.AssociatedContacts.SingleOrDefault(x => x.AssociatedContactID == SelectedEmailLink.AssociatedContact.AssociatedContactID);
                    viewModel.EmailToUse = (EmailToUse)Convert.ToInt32(SelectedEmailLink.LookupExternal.Code);
                    viewModel.SelectedEmailType = viewModel.EmailLinkTypes.SingleOrDefault(x => x.Member == Convert.ToInt32(SelectedEmailLink.LookupExternal.CustomField2));

                    bool? result = _uiVisualizerService.ShowDialog("Common.AddEmailLinkView", viewModel);

                    if (result.HasValue && result.Value)
                    {
                        DOLookupExternal emailLink = SelectedEmailLink.LookupExternal;

                        // The record layout used here: Description is the entity ID, CustomField1
                        // is the associated contact ID, CustomField2 is the link type member, and
                        // Code is the EmailToUse integer.
                        emailLink.Description = EntityID.ToString();
                        emailLink.CustomField1 = viewModel.SelectedAssociatedContact.AssociatedContactID.ToString();
                        emailLink.CustomField2 = viewModel.SelectedEmailType.Member.ToString();
                        emailLink.Code = ((int)viewModel.EmailToUse).ToString();

                        CurrentClientHelper.ClientLookup.SaveLookupExternal(emailLink, LookupExternal.CustomerEmailLinks);

                        // The LookupID is kept before the reload because the reloaded objects are
                        // new instances. The link is matched again by ID, and SelectedEmailLink
                        // becomes null if the ID is no longer in the list.
                        int selectedLink = SelectedEmailLink.LookupExternal.LookupID;
                        EmailLinks = new ObservableCollection<DOEmailLink>(CurrentClientHelper.ClientCommon.GetEmailLinksByEntityID(this.EntityID, this.AssociatedContactType));
                        SelectedEmailLink = EmailLinks.SingleOrDefault(x => x.LookupExternal.LookupID == selectedLink);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion

        #region DeleteContact

        private bool CanExecuteDeleteEmailContactCommand { get { return SelectedEmailLink == null ? false : true; } }
        public SimpleCommand<object, object> DeleteEmailContactCommand { get; private set; }
        /// <summary>
        /// Deletes the selected link after a Yes answer. It then reselects the item at the same
        /// position, or the item before it when the last item was removed.
        /// </summary>
        private void ExecuteDeleteEmailContactCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete this email link?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientLookup.DeleteLookupExternalByLookupID(SelectedEmailLink.LookupExternal.LookupID);
                    // The position is read from the current list before EmailLinks is replaced by
                    // the reload.
                    int index = EmailLinks.IndexOf(SelectedEmailLink);
                    EmailLinks = new ObservableCollection<DOEmailLink>(CurrentClientHelper.ClientCommon.GetEmailLinksByEntityID(this.EntityID, this.AssociatedContactType));

                    if (EmailLinks.Count > 0)
                    {
                        // Example: with three links and index 2 deleted, the reload holds two
                        // items, Count equals index, and index 1 is selected. With index 0
                        // deleted, the item that moved into position 0 is selected.
                        if (EmailLinks.Count == index)
                            SelectedEmailLink = EmailLinks[index - 1];
                        else
                            SelectedEmailLink = EmailLinks[index];
                    }
                }
            }
            catch (ValidationException ex)
            {
                // A ValidationException is treated as an information message and is not logged,
                // unlike the other exceptions.
                _messageBoxService.ShowInformation(ex.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions go to ExceptionHelper.CheckExceptionType with GlobalException,
                // then their message is shown and they are logged under the ViewModel category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion //Delete Contact
        
        #region Double Click

        private bool CanExecuteDoubleClickCommand { get { return true; } }
        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // A double click takes the same path as the edit command.
                EditEmailContactCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion //Double Click

        #region Properties

        #region EntityID
        public int EntityID
        {
            get { return _entityID; }
            set
            {
                // Assigning an equal value returns early, so no PropertyChanged event is raised.
                if (_entityID == value) return;
                _entityID = value;
                NotifyPropertyChanged(_entityIDEventArgs);
            }
        }
        #endregion

        #region AssociatedContactType

        public AssociatedContactType AssociatedContactType
        {
            get { return _associatedContactType; }
            set
            {
                if (_associatedContactType == value) return;
                _associatedContactType = value;
                NotifyPropertyChanged(_associatedContactTypeEventArgs);
            }
        }
        #endregion //AssociatedContactType

        #region EmailLinks
        public ObservableCollection<DOEmailLink> EmailLinks
        {
            get { return _emailLinks; }
            set
            {
                // The comparison is by reference against the incoming collection. The stored
                // collection is always a freshly sorted copy, so it is never the instance the
                // caller passed in.
                if (_emailLinks == value) return;
                _emailLinks = value;

                // Links are ordered by the name string of EmailLinkType, which is alphabetical
                // rather than numeric order.
                _emailLinks = new ObservableCollection<DOEmailLink>(_emailLinks.OrderBy(x => x.EmailLinkType.ToString()));

                NotifyPropertyChanged(_emailLinksEventArgs);
            }
        }
        #endregion

        #region EmailLinkTypes

        public ObservableCollection<DOLookupInternal> EmailLinkTypes
        {
            get { return _emailLinkTypes; }
            set
            {
                if (_emailLinkTypes == value) return;
                _emailLinkTypes = value;
                NotifyPropertyChanged(_emailLinkTypesEventArgs);
            }
        }
        #endregion //EmailLinkTypes

        #region EmailSentToTypes

        /// <summary>
        /// Built lazily on first read, with one entry per EmailToUse enum value: Description is the
        /// value's name and Member is its integer. Setting null makes the next read build the list
        /// again.
        /// </summary>
        public List<DOLookupInternal> EmailSentToTypes
        {
            get
            {
                if (_emailSentToTypes == null)
                {
                    _emailSentToTypes = new List<DOLookupInternal>();
                    foreach (var item in Enum.GetValues(typeof(EmailToUse)))
                    {
                        _emailSentToTypes.Add(new DOLookupInternal() { Description = item.ToString(), Member = Convert.ToInt32(item) });
                    }
                }
                return _emailSentToTypes;
            }
            set
            {
                if (_emailSentToTypes == value) return;
                _emailSentToTypes = value;
                NotifyPropertyChanged(_emailSentToTypesEventArgs);
            }
        }
        #endregion

        #region SelectedEmailLink
        public DOEmailLink SelectedEmailLink
        {
            get { return _selectedEmailLink; }
            set
            {
                if (_selectedEmailLink == value) return;
                _selectedEmailLink = value;
                NotifyPropertyChanged(_selectedEmailLinkEventArgs);
            }
        }
        #endregion

        #endregion //Properties
    }
}
