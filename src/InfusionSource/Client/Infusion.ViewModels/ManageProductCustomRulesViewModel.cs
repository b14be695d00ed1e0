/*
 * Drives a screen that lists custom product pricing methods as rule sets and lets the user add,
 * edit or delete them. The list loads lazily from the client products service. Setting
 * CustomRuleSets to null raises a change notification, so bindings read the getter again and it
 * refetches. Add and edit open a fresh AddEditProductCustomRuleSetViewModel in the generic window
 * and reload the list only when the dialog returns true. Edit and delete act on SelectedRuleSet
 * under a lock keyed by the pricing method type name and ID, which a finally block releases. Any
 * exception is shown to the user and logged.
 */
using System;
using System.Collections.ObjectModel;
using Cinch;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects.Products;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    public class ManageProductCustomRulesViewModel : InfEditableValidatingViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Holds the dialog view model for the current add or edit. Each command replaces it with a
        /// new instance, so no state carries over between dialogs.
        /// </summary>
        private AddEditProductCustomRuleSetViewModel _addEditCustomRuleSetVM;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _addEditCustomRuleSetVMEventArgs = ObservableHelper.CreateArgs<ManageProductCustomRulesViewModel>(x => x.AddEditCustomRuleSetVM);

        /// <summary>
        /// Null means not loaded yet, and the getter fetches on the next read.
        /// </summary>
        private ObservableCollection<DOProductPricingMethod> _customRuleSets;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _customRuleSetsEventArgs = ObservableHelper.CreateArgs<ManageProductCustomRulesViewModel>(x => x.CustomRuleSets);

        private DOProductPricingMethod _selectedRuleSet;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedRuleSetEventArgs = ObservableHelper.CreateArgs<ManageProductCustomRulesViewModel>(x => x.SelectedRuleSet);
        #endregion

        #region Constructor
        public ManageProductCustomRulesViewModel()
        {
            this.AddRuleSetCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddRuleSetCommand, x => ExecuteAddRuleSetCommand());
            this.EditRuleSetCommand = new SimpleCommand<Object, Object>(x => CanExecuteEditRuleSetCommand, x => ExecuteEditRuleSetCommand());
            this.DeleteRuleSetCommand = new SimpleCommand<Object, Object>(x => CanExecuteDeleteRuleSetCommand, x => ExecuteDeleteRuleSetCommand());
        }

        #endregion

        #region Commands
        public SimpleCommand<Object, Object> AddRuleSetCommand { get; private set; }
        /// <summary>
        /// All three commands are always enabled; none of the can-execute checks looks at
        /// SelectedRuleSet.
        /// </summary>
        private Boolean CanExecuteAddRuleSetCommand
        {
            get { return true; }
        }                
        private void ExecuteAddRuleSetCommand()
        {
            try
            {
                AddEditCustomRuleSetVM = new AddEditProductCustomRuleSetViewModel();
                AddEditCustomRuleSetVM.ViewMode = ViewMode.AddRecord;

                Boolean? res = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomRuleSetVM);
                // Only a true dialog result reloads the list; null or false leaves it as it was.
                if (res != null && (Boolean)res)
                {
                    // Setting null raises the notification, so bound views re-read CustomRuleSets
                    // and its getter loads a fresh list that includes the new rule set.
                    CustomRuleSets = null;
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Configuration);                
            }
        }   

        public SimpleCommand<Object, Object> EditRuleSetCommand { get; private set; }
        private Boolean CanExecuteEditRuleSetCommand
        {
            get { return true; }
        }        
        private void ExecuteEditRuleSetCommand()
        {
            try
            {
                // The lock key is the full type name of DOProductPricingMethod plus the method ID,
                // the same key the delete command uses. Editing and deleting the same rule set
                // therefore compete for one lock.
                Boolean gotLock = CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductPricingMethod).ToString(), SelectedRuleSet.ProductPricingMethodID, false);
                // Without the lock no dialog opens; the user sees only an error.
                if (gotLock == true)
                {
                    try
                    {
                        AddEditCustomRuleSetVM = new AddEditProductCustomRuleSetViewModel();
                        AddEditCustomRuleSetVM.ViewMode = ViewMode.EditRecord;

                        AddEditCustomRuleSetVM.CurrentCustomRuleSet = CurrentClientHelper.ClientProducts.GetProductPricingMethodByID(SelectedRuleSet.ProductPricingMethodID);
                        AddEditCustomRuleSetVM.CurrentCustomRuleSet = SelectedRuleSet;

                        Boolean? res = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditCustomRuleSetVM);
                        if (res != null && (Boolean)res)
                        {
                            CustomRuleSets = null;
                        }
                    }
                    finally
                    {
                        // The finally block releases the lock whether the dialog saved, was
                        // cancelled or threw. An exception still reaches the outer catch after the
                        // release.
                        CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductPricingMethod).ToString(), SelectedRuleSet.ProductPricingMethodID);
                    }
                }
                else
                {
                    _messageBoxService.ShowError("Could not lock rule set for editing");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Configuration);                
            }
        }

        public SimpleCommand<Object, Object> DeleteRuleSetCommand { get; private set; }
        private Boolean CanExecuteDeleteRuleSetCommand
        {
            get { return true; }
        }        
        private void ExecuteDeleteRuleSetCommand()
        {
            try
            {
                // Nothing is locked or deleted unless the user answers Yes to the prompt that
                // names the rule set's Description.
                CustomDialogResults dr = _messageBoxService.ShowYesNo(String.Format("Really delete custom rule set {0}?", SelectedRuleSet.Description), CustomDialogIcons.Question);
                if (dr == CustomDialogResults.Yes)
                {
                    
                    Boolean gotLock = CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductPricingMethod).ToString(), SelectedRuleSet.ProductPricingMethodID, false);
                    if (gotLock == true)
                    {
                        try
                        {
                            // The list is reset right after the delete, while the lock is still
                            // held, so the deleted set drops out of the view.
                            CurrentClientHelper.ClientProducts.DeleteProductPricingMethod(SelectedRuleSet);
                            CustomRuleSets = null;
                        }
                        finally
                        {                            
                            // Uses the same lock key as the edit command, and is released even
                            // when the delete throws.
                            CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductPricingMethod).ToString(), SelectedRuleSet.ProductPricingMethodID);
                        }
                    }
                    else
                    {
                        _messageBoxService.ShowError("Could not lock rule set for deleting");
                    }

                }

            }
            catch (Exception ex)
            {
                // Errors from the prompt, the lock calls, the dialog or the service all arrive
                // here. Each one is passed to CheckExceptionType with GlobalException, shown, and
                // logged under the Configuration category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Configuration);                
            }
        }
        #endregion  

        #region ObservableProperties
        public AddEditProductCustomRuleSetViewModel AddEditCustomRuleSetVM 
        {
            get 
            {

                // Creates an empty dialog view model on demand, so a binding that reads this
                // before any command has run gets an object rather than null.
                if (_addEditCustomRuleSetVM == null)
                {
                    _addEditCustomRuleSetVM = new AddEditProductCustomRuleSetViewModel();
                }
                return _addEditCustomRuleSetVM;
            }
            set
            {
                if (_addEditCustomRuleSetVM == value) return;
                _addEditCustomRuleSetVM = value;
                NotifyPropertyChanged(_addEditCustomRuleSetVMEventArgs);
            }
        }
        public ObservableCollection<DOProductPricingMethod> CustomRuleSets
        {
            get
            {
                if (_customRuleSets == null)
                {
                    // Loads on the first read and after each reset to null. Each load wraps the
                    // service's result in a new collection, so bindings get a new list reference.
                    _customRuleSets = new ObservableCollection<DOProductPricingMethod>(CurrentClientHelper.ClientProducts.GetProductPricingMethodsCustomFull(true));
                }
                return _customRuleSets;
            }
            set
            {
                if (_customRuleSets == value) return;
                _customRuleSets = value;
                NotifyPropertyChanged(_customRuleSetsEventArgs);
            }
        }
        public DOProductPricingMethod SelectedRuleSet
        {
            get { return _selectedRuleSet; }
            set
            {
                // Assigning the same instance is ignored. The edit and delete commands read this
                // value when they run, and read it again when they release the lock.
                if (_selectedRuleSet == value) return;
                _selectedRuleSet = value;
                NotifyPropertyChanged(_selectedRuleSetEventArgs);
            }
        }


#endregion

    }
}
