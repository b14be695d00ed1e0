/*
 * Backs a dialog for adding, editing or viewing a product custom price rule set. The edited object
 * is CurrentCustomRuleSet, which the products client creates on first read if none was assigned;
 * callers editing an existing set assign it to replace that new one. Setting ViewMode chooses the
 * window title. SaveCommand sends the object to the products client and then closes the popup.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class AddEditProductCustomRuleSetViewModel : InfEditableValidatingViewModelBase
    {
        DOProductPricingMethod _currentCustomRuleSet;
        public DOProductPricingMethod CurrentCustomRuleSet
        {
            get
            {
                // A null field means a new, unsaved set is created here; assigning null later
                // makes the next read create another one.
                if (_currentCustomRuleSet == null)
                    _currentCustomRuleSet = CurrentClientHelper.ClientProducts.CreateProductPricingMethod();
                return _currentCustomRuleSet;
            }
            set
            {
                if (_currentCustomRuleSet == value) return;
                _currentCustomRuleSet = value;
                NotifyPropertyChanged(_currentCustomRuleSetEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentCustomRuleSetEventArgs = ObservableHelper.CreateArgs<AddEditProductCustomRuleSetViewModel>(x => x.CurrentCustomRuleSet);

        ViewMode _viewMode;
        public ViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                _viewMode = value;

                // Modes other than these three leave the previous title in place; the change is
                // notified even when the mode is the same.
                switch (value)
                {
                    case ViewMode.AddNew: DisplayName = "Add Custom Price Rule Set"; break;
                    case ViewMode.Edit: DisplayName = "Edit Custom Price Rule Set"; break;
                    case ViewMode.View: DisplayName = "View Custom Price Rule Set"; break;
                    default: break;
                }


                NotifyPropertyChanged(_viewModeEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _viewModeEventArgs = ObservableHelper.CreateArgs<AddEditProductCustomRuleSetViewModel>(x => x.ViewMode);

        public AddEditProductCustomRuleSetViewModel()
        {
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
        }

        #region Commands

        private bool CanExecuteSaveCommand { get { return true; } }
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        private void ExecuteSaveCommand()
        {
            try
            {
                CurrentClientHelper.ClientProducts.SaveProductPricingMethod(CurrentCustomRuleSet);
                // Reached only when the save does not throw, so a failed save leaves the popup
                // open and shows the error; true is passed to the close command as its parameter.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The error path checks the exception against the GlobalException type, shows the
                // message and logs a technical audit event.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        #endregion
    }
}
