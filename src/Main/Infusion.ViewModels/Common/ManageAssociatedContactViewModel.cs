using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Controls;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using EventCategory = Infusion.CommonUtilities.EventCategory;
using AssociatedContactType = Infusion.CommonUtilities.AssociatedContactType;
using CustomDialogIcons = Cinch.CustomDialogIcons;


namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for ManageAssociatedContactViewModel.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageAssociatedContactViewModel", true)]
    public class ManageAssociatedContactViewModel : InfViewModelBase
    {
        /// <summary>
        /// The customer whose associated contacts are managed.
        /// </summary>
        public DOCustomer CurrentCustomer;

        #region Properties

        #region AssociatedContactType whether the associated contact is Customer or Supplier

        private AssociatedContactType _associatedContactType;

        /// <summary>
        /// Gets or sets the associated contact type.
        /// </summary>
        /// <value>The associated contact type.</value>
        [DataMember]
        public virtual AssociatedContactType AssociatedContactType
        {
            get { return _associatedContactType; }
            set
            {
                if (_associatedContactType == value) return;
                _associatedContactType = value;
                NotifyPropertyChanged(_associatedContactTypeEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="AssociatedContactType" /> notify property changed event args.
        /// </summary>
        public static readonly PropertyChangedEventArgs _associatedContactTypeEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.AssociatedContactType);

        #endregion AssociatedContactType whether the associated contact is Customer or Supplier

        #region EntityID entity ID whether the associated contact is Customer or Supplier
        private int _entityID;

        /// <summary>
        /// Gets or sets the Entity ID.
        /// </summary>
        /// <value>The Entity ID.</value>
        [DataMember]
        public virtual int EntityID
        {
            get { return _entityID; }
            set
            {
                if (_entityID == value) return;
                _entityID = value;
                NotifyPropertyChanged(_entityIDEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="EntityID" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _entityIDEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.EntityID);
        #endregion EntityID entity ID whether the associated contact is Customer or Supplier

        #region AssociatedContacts list of the associated contact
        private ObservableCollection<DOAssociatedContact> _associatedContacts;

        /// <summary>
        /// Gets or sets the associated contacts.
        /// </summary>
        /// <value>The associated contacts.</value>
        [DataMember]
        public virtual ObservableCollection<DOAssociatedContact> AssociatedContacts
        {
            get
            {
                // The list loads lazily from the service. Setting AssociatedContacts to null is
                // how the commands force a reload on the next read.
                if (_associatedContacts == null)
                {
                    _associatedContacts = new ObservableCollection<DOAssociatedContact>(
                        CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(
                            AssociatedContactType, EntityID, false));

                    // After a load, the first contact is selected, or nothing is selected when the
                    // list is empty. This drives the CanExecute checks of Copy, Edit and Delete.
                    if (_associatedContacts.Count > 0)
                        SelectedAssociatedContact = _associatedContacts.FirstOrDefault();

                    // Clears the cached default and raises its change notification so bindings
                    // re-read DefaultDeliveryAddress against the newly loaded list.
                    _defaultDeliveryAddress = null;
                    NotifyPropertyChanged(_defaultDeliveryAddressEventArgs);
                    NotifyPropertyChanged(_associatedContactsEventArgs);
                }

                return _associatedContacts;
            }
            set
            {
                if (_associatedContacts == value) return;
                _associatedContacts = value;
                NotifyPropertyChanged(_associatedContactsEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="AssociatedContacts" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _associatedContactsEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.AssociatedContacts);
        #endregion AssociatedContact

        #region SelectedAssociatedContact list of the selected associated contact
        private DOAssociatedContact _selectedAssociatedContact;

        /// <summary>
        /// Gets or sets the list of the selected AssociatedContacts.
        /// </summary>
        /// <value>The the list of the selected AssociatedContacts.</value>
        [DataMember]
        public virtual DOAssociatedContact SelectedAssociatedContact
        {
            get { return _selectedAssociatedContact; }
            set
            {
                if (_selectedAssociatedContact == value) return;
                _selectedAssociatedContact = value;
                NotifyPropertyChanged(_selectedAssociatedContactEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="SelectedAssociatedContact" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedAssociatedContactEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.SelectedAssociatedContact);
        #endregion SelectedAssociatedContact list of the selected associated contact

        #region Countries list of the countries
        private ObservableCollection<DOCountry> _countries;

        /// <summary>
        /// Gets or sets the countries.
        /// </summary>
        /// <value>The countries.</value>
        public ObservableCollection<DOCountry> Countries
        {
            get
            {
                if (_countries == null)
                {
                    // Assigning through the setter raises the change notification for the first
                    // load.
                    Countries = new ObservableCollection<DOCountry>(CurrentClientHelper.ClientLookup.GetCountries());
                }

                return _countries;
            }
            set
            {
                if (_countries == value) return;
                _countries = value;
                NotifyPropertyChanged(_countriesEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="Countries" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _countriesEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.Countries);
        #endregion Countries list of the countries

        #region DefaultDeliveryAddress the contact information of the default delivery address

        private DOAssociatedContact _defaultDeliveryAddress;

        /// <summary>
        /// Gets or sets the contact information of the default delivery address.
        /// </summary>
        /// <value>The contact information of the default delivery address.</value>
        [DataMember]
        public virtual DOAssociatedContact DefaultDeliveryAddress
        {
            get
            {
                DOAssociatedContact defaultDeliveryAddress = null;

                // Returns null when the list is empty. Each read searches the current
                // AssociatedContacts again, so the result follows the most recent reload.
                if (AssociatedContacts.Count > 0)
                {
                    defaultDeliveryAddress = AssociatedContacts.FirstOrDefault(x => x.ContactDetailObject.IsDefault);

                    if (defaultDeliveryAddress == null)
                    {
                        defaultDeliveryAddress = AssociatedContacts.FirstOrDefault();
                        // When no contact is flagged as default, reading this property marks the
                        // first contact as the default. Any binding or call that reads it can
                        // therefore change a contact's IsDefault flag.
                        defaultDeliveryAddress.ContactDetailObject.IsDefault = true;
                    }
                }

                return defaultDeliveryAddress;
            }
            private set
            {
                if (_defaultDeliveryAddress == value) return;
                _defaultDeliveryAddress = value;
                NotifyPropertyChanged(_defaultDeliveryAddressEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="DefaultDeliveryAddress" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _defaultDeliveryAddressEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.DefaultDeliveryAddress);

        #endregion DefaultDeliveryAddress the contact information of the default delivery address

        #endregion Properties

        //NB: Be carefull when injecting services via constructor, the dependency injection container (e.g. MEF) is normally responsible for creating instances
        /// <summary>
        /// Initializes a new instance of the <see cref="ManageAssociatedContactViewModel"/> class.
        /// </summary>
        /// <param name="type">The associated contact type.</param>
        public ManageAssociatedContactViewModel(AssociatedContactType type, DOCustomer customer)
        {
            // AssociatedContactType and EntityID must be set before anything reads
            // AssociatedContacts, because the lazy loader passes them to the service.
            AssociatedContactType = type;
            CurrentCustomer = customer;
            // customer must not be null, since CustomerID is read here.
            EntityID = customer.CustomerID;
            DeleteAssociatedContactCommand = new SimpleCommand<Object, Object>(x => CanExecuteDeleteAssociatedContactCommand, x => ExecuteDeleteAssociatedContactCommand());
            EditAssociatedContactCommand = new SimpleCommand<Object, Object>(x => CanExecuteEditAssociatedContactCommand, x => ExecuteEditAssociatedContactCommand());
            AddAssociatedContactCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddAssociatedContactCommand, x => ExecuteAddAssociatedContactCommand());
            CopyCommand = new SimpleCommand<Object, Object>(x => CanExecuteCopyCommand, x => ExecuteCopyCommand());
            GoToNZPostWebsiteCommand = new SimpleCommand<Object, Object>(x => CanExecuteGoToNZPostWebsiteCommand, x => ExecuteGoToNZPostWebsiteCommand());
        }

        #region GoToNZPostWebsiteCommand
        /// <summary>
        /// Gets a value indicating whether the GoToNZPostWebsiteCommand can be executed or not.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can execute GoToNZPostWebsiteCommand; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteGoToNZPostWebsiteCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the GoToNZPostWebsiteCommand
        /// </summary>
        /// <value>The GoToNZPostWebsiteCommand</value>
        public SimpleCommand<Object, Object> GoToNZPostWebsiteCommand { get; private set; }

        /// <summary>
        /// Executes the GoToNZPostWebsiteCommand.
        /// </summary>
        private void ExecuteGoToNZPostWebsiteCommand()
        {
            try
            {
                System.Diagnostics.Process.Start(@"http://www.nzpost.co.nz/tools/address-postcode-finder");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Errors are shown to the user and also logged under the client event category.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion
        #region CopyCommand
        /// <summary>
        /// Gets a value indicating whether the CopyCommand can be executed or not.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can execute CopyCommand; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteCopyCommand
        {
            get
            {
                return SelectedAssociatedContact != null;
            }
        }

        /// <summary>
        /// Gets the CopyCommand
        /// </summary>
        /// <value>The CopyCommand</value>
        public SimpleCommand<Object, Object> CopyCommand { get; private set; }

        /// <summary>
        /// Executes the CopyCommand.
        /// </summary>
        private void ExecuteCopyCommand()
        {
            // The address is copied into the default delivery address, not the selected one.
            // Nothing happens when there are no contacts or no customer.
            if (DefaultDeliveryAddress != null && CurrentCustomer != null)
            {
                DefaultDeliveryAddress.ContactDetailObject.StreetNumber = CurrentCustomer.ContactDetail.StreetNumber;
                DefaultDeliveryAddress.ContactDetailObject.Address1 = CurrentCustomer.ContactDetail.Address1;
                DefaultDeliveryAddress.ContactDetailObject.Address2 = CurrentCustomer.ContactDetail.Address2;
                DefaultDeliveryAddress.ContactDetailObject.Suburb = CurrentCustomer.ContactDetail.Suburb;
                DefaultDeliveryAddress.ContactDetailObject.City = CurrentCustomer.ContactDetail.City;
                DefaultDeliveryAddress.ContactDetailObject.PostCode = CurrentCustomer.ContactDetail.PostCode;
                DefaultDeliveryAddress.ContactDetailObject.CountryID = CurrentCustomer.ContactDetail.CountryID;
            }
        }
        #endregion

        #region AddAssociatedContactCommand
        /// <summary>
        /// Determines whether this instance can execute the AddAssociatedContactCommand command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute AddAssociatedContactCommand; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteAddAssociatedContactCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the AddAssociatedContactCommand
        /// </summary>
        /// <value>The AddAssociatedContactCommand.</value>
        public SimpleCommand<Object, Object> AddAssociatedContactCommand { get; private set; }

        /// <summary>
        /// Executes the AddAssociatedContactCommand.
        /// </summary>
        private void ExecuteAddAssociatedContactCommand()
        {
            try
            {
                var avm = new AddEditAssociatedContactViewModel(CurrentCustomer, ViewMode.AddMode);
                avm.DisplayName = DisplayName;
                var ac = CurrentClientHelper.ClientCommon.CreateAssociatedContact(AssociatedContactType.CustomerDeliveryAddress);
                ac.EntityID = EntityID;
                avm.CurrentAssociatedContact = ac;
                bool? uiResult;

                // The default checkbox is enabled only when other contacts already exist. For the
                // first contact it stays disabled, and DefaultDeliveryAddress will treat that
                // contact as the default anyway.
                if (AssociatedContacts.Count > 0 && ac.ContactDetailObject.IsDefault == false)
                {
                    avm.IsDefaultCheckBoxEnabled = true;
                }

                // A null or false dialog result means the user cancelled, and nothing is saved.
                uiResult = _uiVisualizerService.ShowDialog(
                    "Common.AddEditDeliveryAddressView", avm);

                if (uiResult.HasValue && uiResult.Value)
                {
                    CurrentClientHelper.ClientCommon.SaveAssociatedContact(avm.CurrentAssociatedContact, true);

                    //Recalculate the list of the associated contact
                    AssociatedContacts = null;
                    // Selects the last item of the reloaded list, so the newly saved contact is
                    // expected at the end. An empty reloaded list makes the index -1 and throws,
                    // which lands in the catch below.
                    SelectedAssociatedContact = AssociatedContacts[AssociatedContacts.Count - 1];
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion AddAssociatedContactCommand
        #region EditAssociatedContactCommand
        /// <summary>
        /// Determines whether this instance can execute the EditAssociatedContactCommand command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute EditAssociatedContactCommand; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteEditAssociatedContactCommand
        {
            get { return SelectedAssociatedContact != null; }
        }

        /// <summary>
        /// Gets the EditAssociatedContactCommand
        /// </summary>
        /// <value>The EditAssociatedContactCommand.</value>
        public SimpleCommand<Object, Object> EditAssociatedContactCommand { get; private set; }

        /// <summary>
        /// Executes the EditAssociatedContactCommand.
        /// </summary>
        private void ExecuteEditAssociatedContactCommand()
        {
            // In read-only mode the command does nothing, even though CanExecute only checks that
            // a contact is selected.
            if (CurrentViewMode == ViewMode.ReadOnlyMode)
                return;

            try
            {
                var avm = new AddEditAssociatedContactViewModel(CurrentCustomer, ViewMode.EditMode);
                avm.DisplayName = DisplayName;

                // The dialog edits a deep copy, so cancelling leaves the listed contact untouched.
                // Only a confirmed result is saved and then reloaded from the service.
                avm.CurrentAssociatedContact = GlobalFunctions.DeepClone(SelectedAssociatedContact);

                // Count > 1 because the selected contact is itself in the list. A contact that is
                // already the default cannot be unset from this dialog.
                if (AssociatedContacts.Count > 1 && SelectedAssociatedContact.ContactDetailObject.IsDefault == false)
                {
                    avm.IsDefaultCheckBoxEnabled = true;
                }

                bool? uiResult = _uiVisualizerService.ShowDialog(
                    "Common.AddEditDeliveryAddressView", avm);

                if (uiResult.HasValue && uiResult.Value)
                {
                    CurrentClientHelper.ClientCommon.SaveAssociatedContact(avm.CurrentAssociatedContact, true);

                    //Recalculate the list of the associated contact
                    var oldIndex = AssociatedContacts.IndexOf(SelectedAssociatedContact);
                    var isDefault = SelectedAssociatedContact.ContactDetailObject.IsDefault;
                    AssociatedContacts = null;
                    SelectedAssociatedContact = AssociatedContacts[oldIndex];

                    // Only when the edited contact was the default does the default address need
                    // re-reading by bindings.
                    if (isDefault)
                    {
                        NotifyPropertyChanged(_defaultDeliveryAddressEventArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion EditAssociatedContactCommand
        #region DeleteAssociatedContactCommand
        /// <summary>
        /// Determines whether this instance can execute the DeleteAssociatedContactCommand command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute DeleteAssociatedContactCommand; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteDeleteAssociatedContactCommand
        {
            get { return SelectedAssociatedContact != null; }
        }

        /// <summary>
        /// Gets the DeleteAssociatedContactCommand
        /// </summary>
        /// <value>The DeleteAssociatedContactCommand.</value>
        public SimpleCommand<Object, Object> DeleteAssociatedContactCommand { get; private set; }

        /// <summary>
        /// Executes the DeleteAssociatedContactCommand.
        /// </summary>
        private void ExecuteDeleteAssociatedContactCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete the selected delivery address?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // The delete is a soft delete. Both the contact and its contact detail are
                    // flagged as deleted, then saved like any other change.
                    SelectedAssociatedContact.IsDeleted = true;
                    SelectedAssociatedContact.ContactDetailObject.IsDeleted = true;
                    CurrentClientHelper.ClientCommon.SaveAssociatedContact(SelectedAssociatedContact, true);

                    AssociatedContacts = null;
                    // Selects the first remaining contact, or null when none remain. Null disables
                    // Copy, Edit and Delete.
                    SelectedAssociatedContact = AssociatedContacts.FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion DeleteAssociatedContactCommand
    }
}
