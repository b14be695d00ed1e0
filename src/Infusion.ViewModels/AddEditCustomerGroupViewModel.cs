/*
 * Edits a single customer group lookup record through one validated field, its code. Assigning
 * CurrentCustomerGroup copies the record's Code into the GroupCode wrapper, and the user edits the
 * wrapper. SaveCommand then copies the code back onto the record, hands the record to ClientLookup
 * to save as a CustomerGroup lookup, and closes the popup. Two static rules, shared by every
 * instance, check the wrapper: one flags a blank code, and the other, only for a non-blank code,
 * asks ClientLookup whether the code is unique. SaveCommand is enabled only while IsValid holds.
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
    /// With the NonShared policy, MEF builds a new instance for each import, so each popup has its
    /// own record and wrapper state.
    /// </summary>
    [ExportViewModel("AddEditCustomerGroupViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditCustomerGroupViewModel : InfEditableValidatingViewModelBase
    {
        #region fields

        /// <summary>
        /// A cache of this class' wrapper properties.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Both rules are built once in the static constructor and attached to each instance's
        /// GroupCode wrapper; each rule's delegate returns true when its message applies to the
        /// current code.
        /// </summary>
        private static SimpleRule _uniqueCodeRule;
        private static SimpleRule _emptyCodeRule;

        /// <summary>
        /// Backing field for CurrentCustomerGroup; it stays null until the property is first read
        /// or set, and a read then fills it with a newly created lookup.
        /// </summary>
        DOLookupExternal _currentCustomerGroup;
        public static readonly PropertyChangedEventArgs _currentCustomerGroupEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerGroupViewModel>(x => x.CurrentCustomerGroup);

        #endregion

        /// <summary>
        /// Tab definitions for this viewmodel.
        /// </summary>
        public enum CustomerGroupTabs
        {
            Defaults = 0,
            DiscountMatrix = 1
        };

        #region Constructors

        public AddEditCustomerGroupViewModel()
        {
            // The can-execute delegate reads IsValid on every query, so the command's enabled
            // state follows the validation of the code.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            // The wrapper is given this instance; the unique-code rule later casts the wrapper's
            // ParentViewModel back to this type to reach ClientLookup and the current record.
            GroupCode = new DataWrapper<string>(this, _groupCodeChangeArgs);
            // The unique rule checks for blankness itself, so a blank code reports only the
            // empty-code message, never both.
            _groupCode.AddRule(_emptyCodeRule);
            _groupCode.AddRule(_uniqueCodeRule);
            // Called after GroupCode and its rules are in place; IsValid passes whatever this
            // returns to DataWrapperHelper.AllValid on each check.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditCustomerGroupViewModel>(this);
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
                // The edited code must reach the record first, otherwise the save would send the
                // record's previous code.
                ConvertViewModelToDataModel();
                // Goes through the getter, so if no record was ever assigned, the one created by
                // CreateLookupExternal is the one saved.
                CurrentClientHelper.ClientLookup.SaveLookupExternal(CurrentCustomerGroup, LookupExternal.CustomerGroup);

                // Reached only when the save returns without throwing.
                CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // A failure is shown and logged but not rethrown, so the popup stays open with the
                // user's edits for another try.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);
            }
        }
        #endregion

        #region CustomerGroup

        public DOLookupExternal CurrentCustomerGroup
        {
            get
            {
                // Because creation is lazy, any read of this property, including one from the
                // unique-code rule, can create and cache a new record.
                if (_currentCustomerGroup == null)
                {
                    _currentCustomerGroup = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.CustomerGroup);
                }

                return _currentCustomerGroup;
            }

            set
            {
                // The same instance is already loaded, so the code copy and the change
                // notification are skipped.
                if (_currentCustomerGroup == value) return;
                _currentCustomerGroup = value;

                // The code is copied into the wrapper before listeners are notified. Assigning
                // null clears the field, but this call reads the getter, which at once creates a
                // fresh record, so the field is never left null after a set.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentCustomerGroupEventArgs);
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

                // Only AddMode gives the add title; every other mode shows the edit title.
                DisplayName = CurrentViewMode == ViewMode.AddMode ? "Add Customer Group" : "Edit Customer Group";
            }
        }

        #endregion

        #region Current Tab
        /// <summary>
        /// The screen opens on DiscountMatrix (value 1) rather than on Defaults (value 0).
        /// </summary>
        CustomerGroupTabs _currentTab = CustomerGroupTabs.DiscountMatrix;
        public static readonly PropertyChangedEventArgs _currentTabEventArgs = ObservableHelper.CreateArgs<AddEditCustomerGroupViewModel>(x => x.CurrentTab);
        public CustomerGroupTabs CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (_currentTab == value) return;
                _currentTab = value;

                NotifyPropertyChanged(_currentTabEventArgs);
            }
        }
        #endregion
        #region Group Code
        private DataWrapper<String> _groupCode;
        /// <summary> Gets/sets domain data for property </summary>
        public DataWrapper<String> GroupCode
        {
            get { return _groupCode; }
            // The setter is private because the wrapper is created only in the constructor, and
            // the rules are attached to that one instance.
            private set
            {
                if (_groupCode == value) return;
                _groupCode = value;
                NotifyPropertyChanged(_groupCodeChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _groupCodeChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerGroupViewModel>(x => x.GroupCode);

        #endregion

        #region IsValid

        /// <summary>
        /// Indicates whether or not this class passes Validation.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // True only when both the base validation and DataWrapperHelper.AllValid over the
                // cached wrappers pass; SaveCommand uses this as its enable condition.
                return (base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers));
            }
        }

        #endregion

        /// <summary>
        /// Record to wrapper; called from the CurrentCustomerGroup setter.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            _groupCode.DataValue = CurrentCustomerGroup.Code;
        }

        /// <summary>
        /// Wrapper to record; called by ExecuteSaveCommand just before saving.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            CurrentCustomerGroup.Code = _groupCode.DataValue;
        }

        /// <summary>
        /// Runs once, before any instance is built, so both rules exist when the instance
        /// constructor attaches them. The unique rule's delegate reads _emptyCodeRule only when
        /// evaluated, so assigning _emptyCodeRule after it is harmless.
        /// </summary>
        static AddEditCustomerGroupViewModel()
        {
            _uniqueCodeRule = new SimpleRule("DataValue",
                                     "The customer group code must be unique.",
                                     (domainObject) =>
                                     {
                                         Boolean _result = false;
                                         DataWrapper<String> _dataWrapper = (DataWrapper<String>)domainObject;

                                         // Worked cases: for code "  " the empty rule returns
                                         // true, so this returns false and only the empty message
                                         // shows. For code "RETAIL" ClientLookup is asked with
                                         // that code and the current record's LookupID, and this
                                         // returns true when the answer is not unique.
                                         if (!_emptyCodeRule.ValidateRule(_dataWrapper))
                                         {
                                             AddEditCustomerGroupViewModel _ViewModel = _dataWrapper.ParentViewModel as AddEditCustomerGroupViewModel;
                                             _result = !_ViewModel.CurrentClientHelper.ClientLookup.IsLookupExternalCodeUnique(LookupExternal.CustomerGroup, _dataWrapper.DataValue, _ViewModel.CurrentCustomerGroup.LookupID);
                                         }

                                         return _result;
                                     }
                        );

            _emptyCodeRule = new SimpleRule("DataValue",
                                     "The customer group code cannot be empty.",
                                     (domainObject) =>
                                     {
                                         Boolean _result = false;
                                         DataWrapper<String> _dataWrapper = (DataWrapper<String>)domainObject;

                                         // Null, empty and whitespace-only codes all count as
                                         // empty.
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
