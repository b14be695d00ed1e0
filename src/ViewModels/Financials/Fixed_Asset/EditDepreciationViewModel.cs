/*
 * Edits the description and active flag of one depreciation group inside a popup. Setting
 * CurrentDepreciation loads both values into DataWrappers and begins an edit on each wrapper. OK
 * saves only when a wrapper is dirty, asking for confirmation first when an active group is being
 * deactivated. When nothing is dirty, OK closes the popup with false. The description must be
 * non-empty and letters only, and when it differs from the loaded value it must also be unique
 * according to the fixed-asset client service. Unchecking IsActive on an active group asks
 * straight away and puts the box back to checked if the answer is No.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class EditDepreciationViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// This list is filled after both wrappers exist and is used to put all of them into Edit
        /// mode.
        /// </summary>
        IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        #region Ctor
        public EditDepreciationViewModel()
        {
            IsFloat = true;
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);
            IsActive = new DataWrapper<bool>(this, _isActiveChangeArgs);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<EditDepreciationViewModel>(this);


            OKCommand = new SimpleCommand<Object, Object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            #region Validation
            // The unique rule is built per instance because its lambda reads this instance's
            // CurrentDepreciation. It is stored in a static field, which each new instance
            // overwrites.
            _descriptionUniqueRule = new SimpleRule("DataValue", "Description must be unique.", domainObject =>
            {
                DataWrapper<string> parentObject = (DataWrapper<string>)domainObject;
                // The rule is broken only when the wrapper is editable, the value is non-empty, it
                // differs from the loaded description, and the service reports it as not unique.
                // Because && short-circuits, keeping the loaded name "Plant" never calls the
                // service.
                return (parentObject.IsEditable && !_descriptionEmptyRule.ValidateRule(parentObject) && 
                    parentObject.DataValue != CurrentDepreciation.Description && 
                    !CurrentClientHelper.ClientFixedAsset.CheckDepreciationNameUnique(parentObject.DataValue));
            });
            // The rules are added in this order: empty, unique, letters only. The regex
            // ^[a-zA-Z]+$ rejects spaces and digits, so "Office Equipment" fails.
            _description.AddRule(_descriptionEmptyRule);
            _description.AddRule(_descriptionUniqueRule);
            _description.AddRule(_descriptionTextOnlyRule);
            #endregion
            DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.Edit);
        }
        static SimpleRule _descriptionUniqueRule;

        static SimpleRule _descriptionEmptyRule = new SimpleRule("DataValue", "Description cannot be empty.", parentObject => {

            DataWrapper<string> targetObject = (DataWrapper<string>)parentObject;

            return (string.IsNullOrEmpty(targetObject.DataValue));
        });
        static RegexRule _descriptionTextOnlyRule = new RegexRule("DataValue", "Only Alphabet Letters are valid.", "^[a-zA-Z]+$");
        #endregion

        #region Properties
        private bool CanExecuteOKCommand
        {
            get
            {
                // Only the description's validity decides whether OK can run. The active flag has
                // no rules.
                return (_description.IsValid);
            }
        }
        public SimpleCommand<Object, Object> OKCommand { get; private set; }
        private void ExecuteOKCommand()
        {
            try
            {
                // When neither wrapper is dirty, nothing is saved and the popup closes with false.
                if (_description.IsDirty || _isActive.IsDirty)
                {
                    using (new WaitCursor())
                    {
                        bool ok = true;
                        // This is true only for a change from active to inactive. For example,
                        // stored true and box false gives true, while stored false and box false
                        // gives false. The value is passed on to SaveDepreciation.
                        removeTransactions = (_isActive.DataValue == false && CurrentDepreciation.IsActive == true);
                        if (removeTransactions)
                        {
                            if (_messageBoxService.ShowYesNo("Are you sure you wish to remove all transactions created for this depreciation group?" + Environment.NewLine +
                                "This can only be undone with a backup.", CustomDialogIcons.Question) == CustomDialogResults.No)
                            {
                                // Answering No leaves the popup open and saves nothing.
                                ok = false;
                            }
                        }
                        if (ok)
                        {
                            // The domain object is updated from the wrappers before the service
                            // call, and SaveDepreciation receives that object.
                            CurrentDepreciation.Description = Description.DataValue;
                            CurrentDepreciation.IsActive = _isActive.DataValue;
                            CurrentClientHelper.ClientFixedAsset.SaveDepreciation(CurrentDepreciation, removeTransactions);
                            CloseActivePopUpCommand.Execute(true);
                        }
                    }
                }
                else
                {
                    CloseActivePopUpCommand.Execute(false);
                }
            }
            catch (Exception ex)
            {
                CommonUtilities.Helpers.ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Unexpected);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        private DOLookupExternal _currentDepreciation;
        /// <summary>
        /// The value must not be null, because the setter reads its Description and IsActive.
        /// Assigning the same instance again does nothing.
        /// </summary>
        public DOLookupExternal CurrentDepreciation
        {
            get { return this._currentDepreciation; }
            set
            {
                if (this._currentDepreciation != value)
                {
                    this._currentDepreciation = value;
                    this.NotifyPropertyChanged(_currentDepreciationEventArgs);

                    Description.DataValue = CurrentDepreciation.Description;
                    // If this assignment raises the wrapper's PropertyChanged, the handler asks
                    // nothing. A loaded false matches the group's own false, and a loaded true
                    // fails the handler's first check.
                    IsActive.DataValue = CurrentDepreciation.IsActive;
                    // The edits begin after the values are loaded, so the loaded values are the
                    // state the edit starts from.
                    Description.BeginEdit();
                    IsActive.BeginEdit();
                }
            }
        }
        public static readonly PropertyChangedEventArgs _currentDepreciationEventArgs =
            ObservableHelper.CreateArgs<EditDepreciationViewModel>(x => x.CurrentDepreciation);

        private static readonly PropertyChangedEventArgs _descriptionChangeArgs =
            ObservableHelper.CreateArgs<EditDepreciationViewModel>(x => x.Description);
        private DataWrapper<string> _description;
        public DataWrapper<string> Description
        {
            get { return _description; }
            private set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(_descriptionChangeArgs);
                }
            }
        }

        /// <summary>
        /// Gets/sets the IsActive property.
        /// </summary>
        private static readonly PropertyChangedEventArgs _isActiveChangeArgs =
                   ObservableHelper.CreateArgs<EditDepreciationViewModel>(x => x.IsActive);
        private DataWrapper<bool> _isActive;
        public DataWrapper<bool> IsActive
        {
            get { return _isActive; }
            private set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged(_isActiveChangeArgs);

                    // Removing the handler before adding it keeps a single subscription if the
                    // same wrapper is ever hooked twice.
                    _isActive.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_isActive_PropertyChanged);
                    _isActive.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_isActive_PropertyChanged);
                }
            }
        }
        /// <summary>
        /// The handler does not filter on PropertyName, so any property change on the wrapper can
        /// bring up the question. Setting the value back to true on No raises the event again, but
        /// the first check then fails, so the question does not repeat.
        /// </summary>
        void _isActive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isActive.DataValue == false && CurrentDepreciation.IsActive == true)
            {
                if (_messageBoxService.ShowYesNo("Deactivating this Depreciation Group will remove all group depreciation transactions from any existing Assets." + Environment.NewLine +
                    "This can only be undone with a backup." + Environment.NewLine + 
                    "Do you wish to continue?", CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    IsActive.DataValue = true;
                }
            }
        }
        /// <summary>
        /// System groups return false, so their active flag cannot be edited. All other groups
        /// return true.
        /// </summary>
        public bool CanEditActive
        {
            get
            {
                if (CurrentDepreciation.IsSystem)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        public static readonly PropertyChangedEventArgs _canEditActiveEventArgs =
               ObservableHelper.CreateArgs<EditDepreciationViewModel>(x => x.CanEditActive);

        /// <summary>
        /// This is recomputed on every OK that has dirty wrappers.
        /// </summary>
        private bool removeTransactions;

        #endregion

    }
}
