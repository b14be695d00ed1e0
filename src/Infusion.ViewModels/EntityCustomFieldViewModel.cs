/*
 * Holds the custom field values of one entity for editing, loads them through the client custom
 * field service, and lets the user pick a value from a field's lookup list in a dialog. Entity
 * comes from the constructor, while EntityID and, for fixed assets, AssetTypeID must be set before
 * GetCustomFields is called. The lazily created setup view model shares the entity, and each field
 * it reports as added triggers a full reload. Errors gathers the per-value error texts of the
 * loaded list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using JetBrains.Annotations;
using MEFedMVVM.ViewModelLocator;

using Cinch;

#endregion

namespace Infusion.ViewModels
{
    [ExportViewModel("EntityCustomFieldViewModel", isSingleton: true)]
    [System.Runtime.InteropServices.GuidAttribute("ED9C334A-F382-4B64-9C73-328E22D91626")]
    public class EntityCustomFieldViewModel : InfViewModelBase
    {
        #region Variables
        /// <summary>
        /// Stays null until GetCustomFields runs, and Errors enumerates it, so the list must be
        /// loaded before Errors is read.
        /// </summary>
        private ObservableCollectionWrapper<DOCustomFieldValue> _customFieldValues;
        public static readonly PropertyChangedEventArgs _customFieldValuesEventArgs = ObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.CustomFields);
        private SetupCustomFieldsViewModel _customFieldSetup;
        public static readonly PropertyChangedEventArgs _customFieldSetupEventArgs = ObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.CustomFieldSetup);
        private InfusionEntity _entity;
        public static readonly PropertyChangedEventArgs _entityEventArgs = InfObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.Entity);
        private int _entityID;
        public static readonly PropertyChangedEventArgs _entityIDEventArgs = ObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.EntityID);
        private int _assetTypeID;
        public static readonly PropertyChangedEventArgs _assetTypeIDEventArgs = ObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.AssetTypeID);

        private List<string> _errors = new List<string>();
        public static readonly PropertyChangedEventArgs _errorsEventArgs = InfObservableHelper.CreateArgs<EntityCustomFieldViewModel>(x => x.Errors);
        #endregion

        #region Constructors
        /// <summary>
        /// The entity goes through the property setter, so bindings get a change notification; the
        /// command's CanExecute always returns true.
        /// </summary>
        public EntityCustomFieldViewModel(InfusionEntity entity)
            : base(){
            Entity = entity;
            ManageLookupValuesCommand = new SimpleCommand<object, object>(x => CanExecuteManageLookupValuesCommand,
                                                                          ExecuteManageLookupValuesCommand);

        }
        #endregion

        #region Command Logic

        #region ManageLookupValuesCommand

        private bool CanExecuteManageLookupValuesCommand {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageLookupValuesCommand { get; private set; }

        /// <summary>
        /// The argument is cast to DOCustomFieldValue, so any other type fails the cast and ends in
        /// the catch below. The field is fetched again from the client before the dialog opens,
        /// which gives the dialog its current lookup list.
        /// </summary>
        private void ExecuteManageLookupValuesCommand(object x){
            var manageCustomFieldLookupViewModel = new ManageCustomFieldLookupViewModel();
            try {
                DOCustomFieldValue customFieldValue = (DOCustomFieldValue)x;
                //Get the custom field first
                customFieldValue.CustomField = CurrentClientHelper.ClientCustomField.GetCustomField(customFieldValue.CustomField.CustomFieldID);
                manageCustomFieldLookupViewModel.CustomField = customFieldValue.CustomField;
                string currLookUpVal = customFieldValue.CustomField.LookupValues;
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", manageCustomFieldLookupViewModel);
                // The lookup text is compared with the copy taken before the dialog, and the field
                // is saved when it differs, whether the dialog was accepted or cancelled.
                if (!currLookUpVal.Equals(manageCustomFieldLookupViewModel.CustomField.LookupValues)) {
                    CurrentClientHelper.ClientCustomField.SaveCustomField(manageCustomFieldLookupViewModel.CustomField);
                }
                // Only an accepted dialog (true, not false or null) writes the chosen item into
                // the value.
                if (result.HasValue && result.Value) {
                    customFieldValue.Value = manageCustomFieldLookupViewModel.SelectedItem;
                    int index = CustomFields.IndexOf(customFieldValue);
                    //Holding this refrerence is important to override the view behaivor of need of whole collection
                    CustomFields[index] = null;
                    CustomFields[index] = customFieldValue;
                }
            }
            catch (Exception ex) {
                // Any failure in the steps above, the cast included, is passed to the exception
                // helper, logged under the Application category and shown to the user as its
                // message.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Application);
                _messageBoxService.ShowError(ex.Message);
            }
            finally {
                // The dialog view model is disposed on every path, after success and after an
                // error alike.
                manageCustomFieldLookupViewModel.Dispose();
            }
        }

        #endregion

        #endregion

        #region Properties
        public ObservableCollectionWrapper<DOCustomFieldValue> CustomFields {
            get { return _customFieldValues; }
            set {
                if (_customFieldValues == value) return;
                _customFieldValues = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_customFieldValuesEventArgs);
            }
        }


        /// <summary>
        /// The first read builds the setup view model for the Entity current at that moment.
        /// Assigning through the setter raises a change notification during the get, and the next
        /// line's read finds the field already set, so it creates nothing again. A later change of
        /// Entity does not rebuild an existing setup.
        /// </summary>
        public SetupCustomFieldsViewModel CustomFieldSetup {
            get {
                if (_customFieldSetup == null) {
                    CustomFieldSetup = new SetupCustomFieldsViewModel(Entity);
                    CustomFieldSetup.IsSetupOnly = false;
                    CustomFieldSetup.CustomFieldAdded+=new EventHandler<Infusion.BusinessUtilities.Events.DataObjectEventArgs>(_customFieldSetup_CustomFieldAdded);
                }
                return _customFieldSetup;
            }
            set {
                if (_customFieldSetup == value) return;
                _customFieldSetup = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_customFieldSetupEventArgs);
            }
        }

        /// <summary>
        /// Reloads the whole list from the client so the newly added field shows up with its value.
        /// </summary>
        void _customFieldSetup_CustomFieldAdded(object sender, Infusion.BusinessUtilities.Events.DataObjectEventArgs e)
        {
            GetCustomFields();
        }

        public virtual InfusionEntity Entity {
            get { return _entity; }
            set {
                if (_entity == value) return;
                _entity = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_entityEventArgs);
            }
        }

        public int EntityID {
            get { return _entityID; }
            set {
                if (_entityID == value) return;
                _entityID = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_entityIDEventArgs);
            }
        }

        public int AssetTypeID {
            get { return _assetTypeID; }
            set {
                if (_assetTypeID == value) return;
                _assetTypeID = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_assetTypeIDEventArgs);
            }
        }

        /// <summary>
        /// Each read clears and refills the same list instance with the non-blank error texts, so a
        /// list a caller got earlier changes under it. Example: values whose errors are null, "   "
        /// and "Required" give a one-item list holding "Required". A list set through the setter is
        /// likewise cleared and refilled on the next read.
        /// </summary>
        public List<string> Errors {
            get {
                _errors.Clear();
                foreach (DOCustomFieldValue x in CustomFields) {
                    string error = x.Error;
                    if (!string.IsNullOrWhiteSpace(error)) {
                        _errors.Add(error);
                    }
                }
                return _errors;
            }
            set {
                if (_errors == value) return;
                _errors = value;

                // Update Bindings, No broadcast
                NotifyPropertyChanged(_errorsEventArgs);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces CustomFields with a freshly loaded list, so bindings are notified and earlier
        /// item references no longer belong to it.
        /// </summary>
        public void GetCustomFields() {
            IList<DOCustomFieldValue> customFields;

            // Fixed assets are queried by EntityID and AssetTypeID; every other entity is queried
            // by EntityID together with the entity kind.
            if (Entity == InfusionEntity.FA) {
                customFields = CurrentClientHelper.ClientCustomField.GetFixedAssetCustomFieldValues(EntityID, AssetTypeID);
            }
            else {
                customFields = CurrentClientHelper.ClientCustomField.GetCustomFieldValues(EntityID, Entity);
            }
            //Convert it to oberser list
            CustomFields = new ObservableCollectionWrapper<DOCustomFieldValue>(customFields);
            if (customFields != null) {
                // The last item's sequence goes to the setup view model, which creates that view
                // model here if it does not exist yet; an empty or null result leaves the setup
                // untouched.
                DOCustomFieldValue lastItem = customFields.LastOrDefault();
                if (lastItem != null) {
                    CustomFieldSetup.LastCustomFieldSequence = lastItem.CustomField.Sequence;
                }
            }
        }
        #endregion

    }
}
