/*
 * Lets the user add or edit one customer region lookup record whose only edited value is its code.
 * The record assigned to CurrentCustomerRegion has its Code copied into the RegionCode wrapper. On
 * save, the wrapper's value goes back onto the record, ClientLookup saves it as a CustomerRegion
 * lookup, and the popup closes. The wrapper carries a blank-code rule and a uniqueness rule that
 * consults ClientLookup only for non-blank codes. SaveCommand is enabled only while the base
 * validation and the cached wrappers pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// With the NonShared policy, each import gets a separate instance, so concurrent popups do not
    /// share a record or wrapper.
    /// </summary>
    [ExportViewModel("AddEditCustomerRegionViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditCustomerRegionViewModel : InfEditableValidatingViewModelBase
    {
        #region fields

        /// <summary>
        /// A cache of this class' wrapper properties.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Both rules are shared by all instances and created in the static constructor; a delegate
        /// returning true means that rule's message should be shown.
        /// </summary>
        private static SimpleRule _uniqueCodeRule;
        private static SimpleRule _emptyCodeRule;

        /// <summary>
        /// Null until CurrentCustomerRegion is first read or assigned; a read then stores a newly
        /// created CustomerRegion lookup here.
        /// </summary>
        DOLookupExternal _currentCustomerRegion;
        public static readonly PropertyChangedEventArgs _currentCustomerRegionEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerRegionViewModel>(x => x.CurrentCustomerRegion);

        #endregion

        #region Constructors

        public AddEditCustomerRegionViewModel()
        {
            // IsValid is re-read each time the command is queried, so saving tracks the code's
            // validation state.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            // This instance is handed to the wrapper, and the uniqueness rule recovers it through
            // ParentViewModel.
            RegionCode = new DataWrapper<string>(this, _regionCodeChangeArgs);
            _regionCode.AddRule(_emptyCodeRule);
            // The uniqueness rule runs its own blank check, so an empty code raises only the
            // empty-code message.
            _regionCode.AddRule(_uniqueCodeRule);
            // Built once the wrapper exists; IsValid hands this list to
            // DataWrapperHelper.AllValid.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditCustomerRegionViewModel>(this);
        }

        #endregion

        #region SaveCommand

        private Boolean CanExecuteSaveCommand
        {
            get
            {
                return IsValid;
            }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            try
            {
                // Copying back first ensures the saved record carries the code the user typed.
                ConvertViewModelToDataModel();
                CurrentClientHelper.ClientLookup.SaveLookupExternal(CurrentCustomerRegion, LookupExternal.CustomerRegion);

                // Only a save that does not throw reaches this close.
                CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Errors are reported and logged without rethrowing, leaving the popup and its
                // edits in place.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }
        #endregion

        #region CustomerRegion

        public DOLookupExternal CurrentCustomerRegion
        {
            get
            {
                // Any read, including one from the uniqueness rule, can create and cache a new
                // record here.
                if (_currentCustomerRegion == null)
                {
                    _currentCustomerRegion = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.CustomerRegion);
                }

                return _currentCustomerRegion;
            }

            set
            {
                // Re-assigning the same instance neither re-copies the code nor raises a
                // notification.
                if (_currentCustomerRegion == value) return;
                _currentCustomerRegion = value;

                // The wrapper is refreshed before notification. A null assignment is replaced
                // immediately, because this call reads the getter, which creates a new record.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentCustomerRegionEventArgs);
            }
        }
        public override ViewMode CurrentViewMode
        {
            get
                {
                    return base.CurrentViewMode;
                }
            set
            {
                base.CurrentViewMode = value;

                // Any mode other than AddMode gets the edit title.
                DisplayName = CurrentViewMode == ViewMode.AddMode ? "Add Customer Region" : "Edit Customer Region";
            }
        }

        #endregion

        #region Region Code
        private DataWrapper<String> _regionCode;
        /// <summary> Gets/sets domain data for property </summary>
        public DataWrapper<String> RegionCode
        {
            get { return _regionCode; }
            // The wrapper is only assigned in the constructor, where its rules are attached.
            private set
            {
                if (_regionCode == value) return;
                _regionCode = value;
                NotifyPropertyChanged(_regionCodeChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _regionCodeChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerRegionViewModel>(x => x.RegionCode);

        #endregion

        #region IsValid

        /// <summary>
        /// Indicates whether or not this class passes Validation.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Both the base check and every cached wrapper must pass before SaveCommand is
                // enabled.
                return (base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers));
            }
        }

        #endregion

        /// <summary>
        /// Record to wrapper; used by the CurrentCustomerRegion setter.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            _regionCode.DataValue = CurrentCustomerRegion.Code;
        }

        /// <summary>
        /// Wrapper to record; used by ExecuteSaveCommand before saving.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            CurrentCustomerRegion.Code = _regionCode.DataValue;
        }

        /// <summary>
        /// Runs before the first instance is constructed, so neither rule is null when attached.
        /// The uniqueness delegate looks up _emptyCodeRule at evaluation time, after both
        /// assignments are done.
        /// </summary>
        static AddEditCustomerRegionViewModel()
        {
            _uniqueCodeRule = new SimpleRule("DataValue",
                                     "The customer region code must be unique.",
                                     (domainObject) =>
                                     {
                                         Boolean _result = false;
                                         DataWrapper<String> _dataWrapper = (DataWrapper<String>)domainObject;

                                         // Example: code "NORTH" is not blank, so ClientLookup is
                                         // asked about "NORTH" together with the current record's
                                         // LookupID, and the rule fires when it reports the code
                                         // as not unique. A blank code returns false here.
                                         if (!_emptyCodeRule.ValidateRule(_dataWrapper))
                                         {
                                             AddEditCustomerRegionViewModel _ViewModel = _dataWrapper.ParentViewModel as AddEditCustomerRegionViewModel;
                                             _result = !_ViewModel.CurrentClientHelper.ClientLookup.IsLookupExternalCodeUnique(LookupExternal.CustomerRegion, _dataWrapper.DataValue, _ViewModel.CurrentCustomerRegion.LookupID);
                                         }

                                         return _result;
                                     }
                        );

            _emptyCodeRule = new SimpleRule("DataValue",
                                     "The customer region code cannot be empty.",
                                     (domainObject) =>
                                     {
                                         Boolean _result = false;
                                         DataWrapper<String> _dataWrapper = (DataWrapper<String>)domainObject;

                                         // Null, empty and whitespace-only values all break this
                                         // rule.
                                         if (String.IsNullOrWhiteSpace(_dataWrapper.DataValue))
                                         {
                                             _result = true;
                                         }

                                         return _result;
                                     }
                        );
        }
    }
}
