/*
 * Lets the user list, add, edit and soft-delete the associated contacts of one customer, and shows
 * the custom fields of the selected contact. The constructor and LoadAssociatedContacts both fetch
 * contacts by type and customer ID. Both then drop the entry that holds the customer's own contact
 * detail, so it never appears in the list. Each command opens the add/edit dialog or a
 * confirmation box, saves through CurrentClientHelper.ClientCommon, reloads the list and picks a
 * new selection. Setting SelectedAssociatedContact rebuilds CustomFieldVM for that contact.
 * IncludeInactive decides whether the service returns inactive contacts.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for every import, so two open screens never share
    /// one contact list or selection.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ManageContactViewModel", true)]
    public class ManageContactViewModel : InfViewModelBase
    {
        #region Members

        /// <summary>
        /// Kept from construction and used for two things: on each reload, to filter out the
        /// customer's own contact detail, and as the customer passed to every add/edit dialog.
        /// </summary>
        DOCustomer _customer;
        /// <summary>
        /// Passed straight to the service on every fetch; it starts as false, so the first load
        /// excludes inactive contacts until the IncludeInactive setter changes it.
        /// </summary>
        bool _includeInactive;
        /// <summary>
        /// Each property has a cached PropertyChangedEventArgs like this one, so raising a change
        /// notification doesn't allocate a new argument object.
        /// </summary>
        public static readonly PropertyChangedEventArgs _includeInactiveEventArgs = ObservableHelper.CreateArgs<ManageContactViewModel>(x => x.IncludeInactive);

        AssociatedContactType _associatedContactType;
        public static readonly PropertyChangedEventArgs _associatedContactTypeEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.AssociatedContactType);

        int _entityID;
        public static readonly PropertyChangedEventArgs _entityIDEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.EntityID);

        ObservableCollection<DOAssociatedContact> _associatedContacts;
        public static readonly PropertyChangedEventArgs _associatedContactsEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.AssociatedContacts);

        DOAssociatedContact _selectedAssociatedContact;
        public static readonly PropertyChangedEventArgs _selectedAssociatedContactEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.SelectedAssociatedContact);

        ObservableCollection<DOCountry> _countries;
        public static readonly PropertyChangedEventArgs _countriesEventArgs = InfObservableHelper.CreateArgs<ManageAssociatedContactViewModel>(x => x.Countries);

        EntityCustomFieldViewModel _customFieldVM;
        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<ManageContactViewModel>(x => x.CustomFieldVM);

        #endregion

        #region Constructors
        /// <summary>
        /// Requires a non-null customer, because CustomerID is read at once. The list is loaded
        /// here with _includeInactive still false.
        /// </summary>
        public ManageContactViewModel(AssociatedContactType type, DOCustomer customer)
        {
         
            AssociatedContactType = type;
            _customer = customer;

            // EntityID is the key the service uses to find contacts and the ID stamped on new
            // contacts in ExecuteAddAssociatedContactCommand.
            EntityID = customer.CustomerID;
            AssociatedContacts = new ObservableCollection<DOAssociatedContact>(CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType, EntityID, _includeInactive));

            // removing the contact adress from the list to prevent deleting 
            if (customer.ContactDetail != null)
            {
                // Reading the field is the same as reading AssociatedContacts, since that setter
                // has just stored the new collection in _associatedContacts.
                var contactToRemove = _associatedContacts.FirstOrDefault(x => x.ContactDetailID == customer.ContactDetail.ContactDetailID);

                if (contactToRemove != null)
                {
                    AssociatedContacts.Remove(contactToRemove);
                }
            }

            // An empty list yields null, so the edit and delete commands start disabled and no
            // custom field view model is built.
            SelectedAssociatedContact = _associatedContacts.FirstOrDefault();

            //Delete command
            DeleteAssociatedContactCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteAssociatedContactCommand,
                                                                               x => ExecuteDeleteAssociatedContactCommand());

            //Edit command
            EditAssociatedContactCommand = new SimpleCommand<object, object>(x => CanExecuteEditAssociatedContactCommand,
                                                                             x => ExecuteEditAssociatedContactCommand());

            //Add command
            AddAssociatedContactCommand = new SimpleCommand<object, object>(x => CanExecuteAddAssociatedContactCommand,
                                                                            x => ExecuteAddAssociatedContactCommand());

            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand,
                                                                   x => ExecuteDoubleClickCommand());


        }



        #endregion
        /// <summary>
        /// Replaces the whole collection instead of editing it in place, so the view rebinds
        /// through the AssociatedContacts change notification. SelectedAssociatedContact is not
        /// touched here; every caller picks its own selection afterwards.
        /// </summary>
        private void LoadAssociatedContacts()
        {
            AssociatedContacts = new ObservableCollection<DOAssociatedContact>(CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType, EntityID, _includeInactive));

            // removing the contact adress from the list to prevent deleting 
            if (_customer.ContactDetail != null)
            {
                // A match is made only on ContactDetailID. If the customer has no contact detail,
                // the list is kept as fetched.
                var contactToRemove = _associatedContacts.FirstOrDefault(x => x.ContactDetailID == _customer.ContactDetail.ContactDetailID);

                if (contactToRemove != null)
                {
                    AssociatedContacts.Remove(contactToRemove);
                }
            }
        }

        #region Command private/public

        #region Add

        bool CanExecuteAddAssociatedContactCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AddAssociatedContactCommand { get; private set; }

        void ExecuteAddAssociatedContactCommand()
        {
            try
            {
                // The dialog edits a fresh contact made by the service for the current type, with
                // EntityID set to this customer. Nothing is saved unless the dialog returns true;
                // a false or null result is treated as cancel.
                var vm = new AddEditAssociatedContactViewModel(_customer, ViewMode.AddNew);
                vm.DisplayName = DisplayName;
                var contact = CurrentClientHelper.ClientCommon.CreateAssociatedContact(AssociatedContactType);
                contact.EntityID = EntityID;
                vm.CurrentAssociatedContact = contact;
                bool? dialogResult = _uiVisualizerService.ShowDialog("Common.AddEditContactView", vm);
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    CurrentClientHelper.ClientCommon.SaveAssociatedContact(vm.CurrentAssociatedContact, true);
                    LoadAssociatedContacts();
                    if (AssociatedContacts != null && AssociatedContacts.Count > 0)
                    {
                        // Selects the last entry of the reloaded list, whatever order the service
                        // returns the contacts in.
                        SelectedAssociatedContact = AssociatedContacts[AssociatedContacts.Count - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                // Every command handler uses this same catch block, so a failed save or load
                // appears as an error box and is logged under EventCategory.Unhandled, and the
                // view model stays open.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unhandled);
            }
        }

        #endregion

        #region Edit

        bool CanExecuteEditAssociatedContactCommand
        {
            get
            {
                return SelectedAssociatedContact != null;
            }
        }

        public SimpleCommand<object, object> EditAssociatedContactCommand { get; private set; }

        /// <summary>
        /// Does nothing while CurrentViewMode is View, so a read-only screen can't open the editor
        /// even through the double-click command.
        /// </summary>
        void ExecuteEditAssociatedContactCommand()
        {
            if (CurrentViewMode != ViewMode.View)
            {
                try
                {
                    var vm = new AddEditAssociatedContactViewModel(_customer,ViewMode.Edit);
                    vm.DisplayName = DisplayName;
                    // The dialog works on a deep copy. Cancelling leaves the listed object
                    // untouched, and only a confirmed result is saved.
                    vm.CurrentAssociatedContact = GlobalFunctions.DeepClone(SelectedAssociatedContact);
                    bool? dialogResult = _uiVisualizerService.ShowDialog("Common.AddEditContactView", vm);
                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                       
                        CurrentClientHelper.ClientCommon.SaveAssociatedContact(vm.CurrentAssociatedContact, true);
                        // The position is taken before the reload because the reloaded list holds
                        // new objects. Selection is then restored by position, not by identity.
                        // For example, editing the third of four contacts gives index 2; after the
                        // reload, AssociatedContacts[2] is selected. If the list has shrunk to two
                        // items, 2 is not less than 2, so the selection is left as it was.
                        int SelectedAssociatedContactIndex = AssociatedContacts.IndexOf(SelectedAssociatedContact);
                        LoadAssociatedContacts();
                        if (SelectedAssociatedContactIndex < AssociatedContacts.Count && AssociatedContacts.Count != 0)
                        {
                            SelectedAssociatedContact = AssociatedContacts[SelectedAssociatedContactIndex];
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                    _messageBoxService.ShowError(ex.Message);
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unhandled);
                }
            }
        }

        #endregion

        #region IncludeInactive Property

        /// <summary>
        /// The setter returns early when the value does not change, so binding the same value never
        /// triggers a reload.
        /// </summary>
        public bool IncludeInactive
        {
            get { return _includeInactive; }
            set
            {
                if (_includeInactive == value)
                    return;

                _includeInactive = value;

                // Reloads before notifying, so anything reacting to IncludeInactive already sees
                // the refreshed list. The current selection is left in place.
                LoadAssociatedContacts();

                NotifyPropertyChanged(_includeInactiveEventArgs);
            }
        }

        #endregion

        #region Delete

        bool CanExecuteDeleteAssociatedContactCommand
        {
            get
            {
                return SelectedAssociatedContact != null;
            }
        }

        public SimpleCommand<object, object> DeleteAssociatedContactCommand { get; private set; }

        /// <summary>
        /// Deletion is a soft delete. The contact and its ContactDetailObject are both flagged
        /// IsDeleted and saved, not removed through a separate call.
        /// </summary>
        void ExecuteDeleteAssociatedContactCommand()
        {
            try
            {
                // DisplayName fills in the wording of the prompt. Any answer except Yes leaves the
                // contact unchanged.
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to delete the selected {0}?", DisplayName), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    SelectedAssociatedContact.IsDeleted = true;
                    SelectedAssociatedContact.ContactDetailObject.IsDeleted = true;

                    CurrentClientHelper.ClientCommon.SaveAssociatedContact(SelectedAssociatedContact, true);

                    LoadAssociatedContacts();
                    // After the reload, the first remaining contact is selected; if none remain,
                    // the selection becomes null, which disables edit and delete.
                    SelectedAssociatedContact = _associatedContacts.FirstOrDefault();

                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unhandled);
            }
        }

        #endregion

        #region DoubleClick

        bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        void ExecuteDoubleClickCommand()
        {
            try
            {
                // Sends the double-click through the edit command, so the edit handler's view-mode
                // check and dialog flow apply to it as well.
                EditAssociatedContactCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unhandled);
            }
        }

        #endregion

        #endregion
        #region Properties

            #region AssociatedContactType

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
                if (_associatedContactType == value)
                    return;

                _associatedContactType = value;
                NotifyPropertyChanged(_associatedContactTypeEventArgs);
            }
        }

            #endregion

            #region EntityID

        /// <summary>
        /// Gets or sets the Entity ID this contact relates to.
        /// </summary>
        /// <value>
        /// The Entity ID.
        /// </value>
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
        #endregion

            #region AssociatedContacts

        /// <summary>
        /// Gets the contact addresses.
        /// </summary>
        /// <value>The contact addresses.</value>
        [DataMember]
        public virtual ObservableCollection<DOAssociatedContact> AssociatedContacts
        {
            get { return _associatedContacts; }
            set
            {
                if (_associatedContacts == value) return;

                _associatedContacts = value;
                NotifyPropertyChanged(_associatedContactsEventArgs);
            }
        }

        #endregion

            #region SelectedAssoctiatedContact

        /// <summary>
        /// Gets or sets the selected contact address.
        /// </summary>
        /// <value>The selectedcontact address.</value>
        [DataMember]
        public virtual DOAssociatedContact SelectedAssociatedContact
        {
            get { return _selectedAssociatedContact; }
            set
            {
                // Setting the same value returns early, which avoids rebuilding and refetching the
                // custom fields.
                if (_selectedAssociatedContact == value) return;

                _selectedAssociatedContact = value;

                // Setting the selection to null skips this block, so CustomFieldVM keeps the
                // fields of the previously selected contact.
                if (_selectedAssociatedContact != null)
                {
                    // A new EntityCustomFieldViewModel is built for each selection, keyed by the
                    // contact's AssociatedContactID and opened in View mode, so custom fields can
                    // be read here but not edited. GetCustomFields runs before the mode is set.
                    CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.SupplierContact);
                    CustomFieldVM.EntityID = _selectedAssociatedContact.AssociatedContactID;
                    CustomFieldVM.GetCustomFields();
                    CustomFieldVM.CurrentViewMode = ViewMode.View;
                }

                //refreshing the selected  contact tab                
                NotifyPropertyChanged(_selectedAssociatedContactEventArgs);
            }
        }
        #endregion

            #region ContactDetailCountries
        /// <summary>
        /// Gets the ContactDetailCountries.
        /// </summary>
        /// <value>The countries.</value>
        public ObservableCollection<DOCountry> Countries
        {
            get
            {
                // Loaded lazily on first read. Because the getter assigns through the setter, the
                // first read also raises PropertyChanged for Countries.
                if (_countries == null)
                {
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

            #endregion

            #region CustomFieldViewModel

        /// <summary>
        /// Replaced by the SelectedAssociatedContact setter, not edited in place. Binding to this
        /// property picks up each new instance through the change notification.
        /// </summary>
        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                return _customFieldVM;
            }
            set
            {
                if (_customFieldVM == value) return;

                _customFieldVM = value;
                NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        #endregion

        #endregion

    }
}
