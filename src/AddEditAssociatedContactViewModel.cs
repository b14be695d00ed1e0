using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View Model for Add Edit Associated Contact
    /// </summary>
    public class AddEditAssociatedContactViewModel : InfViewModelBase
    {
        #region Member variables

        /// <summary>
        /// Email Personal dataobject
        /// </summary>
        private DataWrapper<string> _emailPersonal;

        /// <summary>
        /// Email Business dataobject
        /// </summary>
        private DataWrapper<string> _emailBusiness;

        /// <summary>
        /// Email valid rule
        /// </summary>
        private static RegexRule emailValidRule;

        /// <summary>
        /// Customer variable
        /// </summary>
        private DOCustomer _customer;

        /// <summary>
        /// Instance of ViewMode to indicate add/update situation
        /// </summary>
        private ViewMode _currentViewMode;

        /// <summary>
        /// Associated contact
        /// </summary>
        private DOAssociatedContact _currentAssociatedContact;

        /// <summary>
        /// Event args for the CurrentAssociatedContact model
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentAssociatedContactEventArgs = InfObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.CurrentAssociatedContact);

        /// <summary>
        /// Country to be displayed
        /// </summary>
        private ObservableCollection<DOCountry> _countries;

        /// <summary>
        /// Event args for the countries
        /// </summary>
        public static readonly PropertyChangedEventArgs _countriesEventArgs = InfObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.Countries);

        /// <summary>
        /// Variable to hold custom field viewmodel
        /// </summary>
        private EntityCustomFieldViewModel _customFieldVM;

        /// <summary>
        /// Event arg for Custom Field
        /// </summary>
        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.CustomFieldVM);

        /// <summary>
        /// Email Personal Change EventArgs
        /// </summary>
        private static readonly PropertyChangedEventArgs _emailPersonalChangeArgs = ObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.EmailPersonal);

        /// <summary>
        /// Email Business Change EventArgs
        /// </summary>
        private static readonly PropertyChangedEventArgs _emailBusinessChangeArgs = ObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.EmailBusiness);

        /// <summary>
        /// Contact details is default or not
        /// </summary>
        private bool _isDefaultCheckBoxEnabled;

        /// <summary>
        /// Event args for the isDefault property model
        /// </summary>
        public static readonly PropertyChangedEventArgs _isDefaultCheckBoxEnabledEventArgs = InfObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.IsDefaultCheckBoxEnabled);

        /// <summary>
        /// Member variable for AssociatedContacts collection
        /// </summary>
        private ObservableCollection<DOAssociatedContact> _associatedContacts;

        /// <summary>
        /// Event arg for AssociatedContacts
        /// </summary>
        public static readonly PropertyChangedEventArgs _associatedContactsEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.AssociatedContacts);

        /// <summary>
        /// Event args for the Selected Associated Contact model
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedContactEventArgs = InfObservableHelper.CreateArgs<AddEditAssociatedContactViewModel>(x => x.SelectedContact);

        #endregion Member variables

        #region Ctor

        /// <summary>
        /// Initializes static members of the <see cref="AddEditAssociatedContactViewModel"/> class.
        /// </summary>
        static AddEditAssociatedContactViewModel()
        {
            emailValidRule = new RegexRule("DataValue", "The entered email address is invalid.", @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,})$");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddEditAssociatedContactViewModel"/> class.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <param name="viewMode">The view mode.</param>
        public AddEditAssociatedContactViewModel(DOCustomer customer, ViewMode viewMode)
        {
            // The wrappers are created first because the rules below are attached to them, and the
            // CurrentAssociatedContact setter writes into their DataValue.
            EmailPersonal = new DataWrapper<string>(this, _emailPersonalChangeArgs);
            EmailBusiness = new DataWrapper<string>(this, _emailBusinessChangeArgs);

            OKCommand = new SimpleCommand<object, object>(
                    x => CanExecuteOKCommand, x => this.ExecuteOKCommand());

            CancelCommand = new SimpleCommand<object, object>(
                    x => CanExecuteCancelCommand, x => this.ExecuteCancelCommand());

            // Both wrappers share the single static rule instance.
            this.EmailBusiness.AddRule(emailValidRule);
            this.EmailPersonal.AddRule(emailValidRule);
            _customer = customer;
            // The view mode and the customer must both be set before AssociatedContacts, because
            // that setter reads CurrentViewMode and _customer to decide the preselection.
            CurrentViewMode = viewMode;
            AssociatedContacts = new ObservableCollection<DOAssociatedContact>(CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType.Customer, customer.CustomerID, true));
        }

        #endregion Ctor

        #region Properties

        #region Can Execute

        /// <summary>
        /// Gets a value indicating whether this instance can execute ok command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute ok command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        #endregion Can Execute

        /// <summary>
        /// Ok command.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Executes the OK command.
        /// </summary>
        private void ExecuteOKCommand()
        {
            // Any exception in this block, including a null CurrentAssociatedContact or
            // ContactDetailObject, reaches the catch below. The close call is then skipped, so the
            // popup stays open.
            try
            {
                // save entity custom fields
                if (CustomFieldVM != null)
                {
                    // Custom field values are copied onto the contact only when a custom field
                    // view model exists, which happens for Customer-type contacts.
                    this.CurrentAssociatedContact.CustomFieldValues = this.CustomFieldVM.CustomFields.ToList();
                }

                //// Setting email personal and business  on current contact detail object for current associated contact
                this._currentAssociatedContact.ContactDetailObject.EmailBusiness = EmailBusiness.DataValue;
                this._currentAssociatedContact.ContactDetailObject.EmailPersonal = EmailPersonal.DataValue;

                // The email values are written onto the contact before the popup closes with true.
                // Cancel closes with false and writes nothing.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Shell);
            }
        }

        #region Can Execute

        /// <summary>
        /// Gets a value indicating whether this instance can execute cancel command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute cancel command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        #endregion Can Execute

        /// <summary>
        /// Cancel Command
        /// </summary>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Closes without copying any edited values onto the contact.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Shell);
            }
        }

        #region ICurrentViewAware Implementation

        /// <summary>
        /// Gets or sets the mode in which the current view is to function.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }

            set
            {
                // The early return stops a repeated assignment of the same mode from adding the
                // prefix again.
                if (_currentViewMode == value)
                {
                    return;
                }

                _currentViewMode = value;

                switch (value)
                {
                    case ViewMode.AddNew:
                        // The prefix is prepended to the current DisplayName, so each change of
                        // mode adds one more prefix.
                        DisplayName = "Add " + DisplayName;
                        break;
                    case ViewMode.Edit:
                        DisplayName = "Edit " + DisplayName;
                        break;
                    case ViewMode.Other:
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        #endregion ICurrentViewAware Implementation

        /// <summary>
        /// Gets or sets the associated contact which is currently being added or edited.
        /// </summary>
        /// <value>The Current Associated Contact.</value>
        public DOAssociatedContact CurrentAssociatedContact
        {
            get
            {
                return _currentAssociatedContact;
            }

            set
            {
                if (_currentAssociatedContact == value)
                {
                    return;
                }

                _currentAssociatedContact = value;
                // Assigning null stores null and raises the change event, but leaves the email
                // wrappers and CustomFieldVM holding their previous values.
                if (_currentAssociatedContact != null)
                {
                    switch (_currentAssociatedContact.AssociatedContactType)
                    {
                        case AssociatedContactType.Customer:
                        {
                            // A new custom field view model is built for every Customer-type
                            // contact assigned. Its mode is copied after the fields are loaded.
                            CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.Customer);
                            CustomFieldVM.EntityID = _currentAssociatedContact.AssociatedContactID;
                            CustomFieldVM.GetCustomFields();
                            CustomFieldVM.CurrentViewMode = CurrentViewMode;
                        }

                        break;
                        case AssociatedContactType.Agency:
                        break;
                        case AssociatedContactType.Supplier:
                        break;
                        case AssociatedContactType.Staff:
                        break;
                    }

                    // The wrappers are loaded from the contact's details, so their rules validate
                    // what the user edits. The values only go back to the contact in
                    // ExecuteOKCommand.
                    EmailBusiness.DataValue = _currentAssociatedContact.ContactDetailObject.EmailBusiness;
                    EmailPersonal.DataValue = _currentAssociatedContact.ContactDetailObject.EmailPersonal;
                }

                NotifyPropertyChanged(_currentAssociatedContactEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Countrys.
        /// </summary>
        /// <value>The Countrys.</value>
        public ObservableCollection<DOCountry> Countries
        {
            get
            {
                // Countries are loaded from the lookup on first read. Assigning null makes the
                // next read load them again.
                if (_countries == null)
                {
                    _countries = new ObservableCollection<DOCountry>(CurrentClientHelper.ClientLookup.GetCountries());
                }

                return _countries;
            }

            set
            {
                if (_countries == value)
                {
                    return;
                }

                _countries = value;
                NotifyPropertyChanged(_countriesEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the custom field VM.
        /// </summary>
        /// <value>
        /// The custom field VM.
        /// </value>
        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                return _customFieldVM;
            }

            set
            {
                if (_customFieldVM == value)
                {
                    return;
                }

                _customFieldVM = value;
                this.NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the contact's Personal Email.
        /// </summary>
        /// <value>
        /// The Contact's Personal Email.
        /// </value>
        public DataWrapper<string> EmailPersonal
        {
            get
            {
                return _emailPersonal;
            }

            private set
            {
                if (_emailPersonal == value)
                {
                    return;
                }

                _emailPersonal = value;
                NotifyPropertyChanged(_emailPersonalChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the contact's business email.
        /// </summary>
        /// <value>
        /// The contact's business email.
        /// </value>
        public DataWrapper<string> EmailBusiness
        {
            get 
            { 
                return _emailBusiness; 
            }

            private set
            {
                if (_emailBusiness == value)
                {
                    return;
                }

                _emailBusiness = value;
                this.NotifyPropertyChanged(_emailBusinessChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default check box enabled.
        /// </summary>
        public bool IsDefaultCheckBoxEnabled
        {
            get
            {
                return _isDefaultCheckBoxEnabled;
            }

            set
            {
                if (_isDefaultCheckBoxEnabled == value)
                {
                    return;
                }

                _isDefaultCheckBoxEnabled = value;
                this.NotifyPropertyChanged(_isDefaultCheckBoxEnabledEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the customer's associated contacts.
        /// </summary>
        /// <value>
        /// The associated contacts.
        /// </value>
        public virtual ObservableCollection<DOAssociatedContact> AssociatedContacts
        {
            get
            {
                return this._associatedContacts;
            }

            set
            {
                if (this._associatedContacts == value)
                {
                    return;
                }

                _associatedContacts = value;
                // Setting this to null throws here because Count is read. In Edit mode the contact
                // whose ContactDetailID matches the customer's contact detail is preselected. If
                // there is no match, FirstOrDefault gives null, which SelectedContact ignores.
                if (AssociatedContacts.Count > 0
                    && CurrentViewMode == ViewMode.Edit && _customer.ContactDetail != null)
                {
                    SelectedContact = AssociatedContacts.FirstOrDefault(x => x.ContactDetailID == _customer.ContactDetail.ContactDetailID);
                }

                NotifyPropertyChanged(_associatedContactsEventArgs);
            }
        }

        /// <summary>
        /// Scope of interest.
        /// </summary>
        public DOAssociatedContact SelectedContact
        {
            // Returns the working copy, not the list item that was selected.
            get
            {
                return _currentAssociatedContact;
            }

            set
            {
                if (_currentAssociatedContact == value)
                {
                    return;
                }
                
                // A null selection is ignored and the current contact stays in place, so the
                // selection cannot be cleared through this property.
                if (value != null)
                {
                    DOAssociatedContact associatedContacts = CurrentClientHelper.ClientCommon.CreateAssociatedContact(AssociatedContactType.Staff);
                    // The working contact is a deep clone of the chosen list item, so edits made
                    // in this popup are applied to the copy rather than to the entry held in
                    // AssociatedContacts.
                    associatedContacts = GlobalFunctions.DeepClone<DOAssociatedContact>(value);
                    // The copy is always typed as Staff, so when it is assigned to
                    // CurrentAssociatedContact below, the Customer branch there does not run and
                    // CustomFieldVM is not rebuilt from this path.
                    associatedContacts.AssociatedContactType = AssociatedContactType.Staff;
                    // In AddNew mode the copy has its IDs, versions and state flags reset, so it
                    // carries none of the source contact's identity, version or default flag.
                    if (CurrentViewMode == ViewMode.AddNew)
                    {
                        associatedContacts.AssociatedContactID = 0;
                        associatedContacts.IsActive = true;
                        associatedContacts.IsDeleted = false;
                        associatedContacts.ContactDetailID = 0;
                        associatedContacts.Version = 0;
                        associatedContacts.ContactDetailObject.ContactDetailID = 0;
                        associatedContacts.ContactDetailObject.IsActive = true;
                        associatedContacts.ContactDetailObject.IsDefault = false;
                        associatedContacts.ContactDetailObject.IsDeleted = false;
                        associatedContacts.ContactDetailObject.Version = 0;
                        // For company accounts, CompanyName on the copy is taken from its Title.
                        if (_customer.CustomerAccountType == CustomerAccountType.Company)
                        {
                            associatedContacts.ContactDetailObject.CompanyName = associatedContacts.ContactDetailObject.Title.ToString();
                        }
                       
                    }

                    // This setter loads the email wrappers from the copy, so the copy's
                    // ContactDetailObject must not be null.
                    CurrentAssociatedContact = associatedContacts;
                    // SelectedContact shares its backing field with CurrentAssociatedContact, and
                    // that setter raises only its own change event, so this one is raised
                    // separately.
                    NotifyPropertyChanged(_selectedContactEventArgs);
                }
            }
        }

        #endregion Properties
    }
}
