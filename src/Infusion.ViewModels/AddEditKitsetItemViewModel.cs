/*
 * Popup view model for choosing which product a kitset component refers to. Assigning
 * CurrentProductComponent copies its existing ComponentObject into SelectedComponent, so the popup
 * opens showing the current choice. The OK command writes the selection back onto the component as
 * both object and ProductID, asks the client product helper to validate it, and then closes the
 * popup. Failures are passed to the exception type check, shown in a message box and logged to the
 * audit under the System category.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class AddEditKitsetItemViewModel : InfEditableValidatingViewModelBase
	{
        #region Constructors

        public AddEditKitsetItemViewModel()
		{
			// OK is always enabled because CanExecuteOKCommand returns true, so null checks happen
			// inside ExecuteOKCommand instead.
			OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x=> ExecuteOKCommand());
		}

		#endregion // Constructor

		#region Commands

		private bool CanExecuteOKCommand
		{
			get { return true; }
		}

        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                using (new WaitCursor())
                {
                    // If either value is null, nothing is written or validated, yet the popup
                    // still closes with true.
                    if (_selectedComponent != null && CurrentProductComponent != null)
                    {
                        CurrentProductComponent.ComponentObject = this.SelectedComponent;
                        // The ID comes from the same product that was just assigned as the object,
                        // so the two fields stay in step.
                        CurrentProductComponent.ComponentID = _selectedComponent.ProductID;

                        CurrentClientHelper.ClientProducts.ValidateProductComponent(CurrentProductComponent, false);
                    }
                }

                // This runs only after the wait cursor is disposed; an exception from validation
                // skips it and leaves the popup open.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }

		#endregion // Commands

        #region Properties

        private IDOProductComponent _currentProductComponent;
        public static readonly PropertyChangedEventArgs _currentProductComponentEventArgs = InfObservableHelper.CreateArgs<AddEditKitsetItemViewModel>(x => x.CurrentProductComponent);
        public IDOProductComponent CurrentProductComponent
        {
            get { return _currentProductComponent; }
            set
            {
                if (_currentProductComponent == value)
                    return;

                _currentProductComponent = value;

                // A null component leaves SelectedComponent holding whatever the previous
                // component had selected.
                if (_currentProductComponent != null)
                    SelectedComponent = _currentProductComponent.ComponentObject;

                NotifyPropertyChanged(_currentProductComponentEventArgs);
            }
        }

        private DOProduct _selectedComponent;
        public static readonly PropertyChangedEventArgs _selectedComponentEventArgs = ObservableHelper.CreateArgs<AddEditKitsetItemViewModel>(x => x.SelectedComponent);
        public DOProduct SelectedComponent
        {
            get { return _selectedComponent; }
            set
            {
                // Assigning the value already held returns early, so no PropertyChanged is raised.
                if (_selectedComponent == value)
                    return;

                _selectedComponent = value;

                NotifyPropertyChanged(_selectedComponentEventArgs);
            }
        }

        #endregion
    }
}
