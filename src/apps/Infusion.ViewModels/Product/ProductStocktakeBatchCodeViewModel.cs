/*
 * Backs a floating popup for entering a product code and holds the product being edited in
 * CurrentProduct. OK and Cancel both close the workspace and then the active popup, passing true
 * for OK and false for Cancel. Any exception while closing is shown to the user and logged.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel;

namespace Infusion.ViewModels
{
    [ExportViewModel("ProductStocktakeBatchCodeViewModel",true)]
    public class ProductStocktakeBatchCodeViewModel : InfViewModelBase
    {
        #region Data

        private DOProduct _currentProduct;
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = InfObservableHelper.CreateArgs<ProductStocktakeBatchCodeViewModel>(x => x.CurrentProduct);

        #endregion

        #region Ctor

        public ProductStocktakeBatchCodeViewModel()
        {
            IsFloat = true;
            CanFloat = true;
            DisplayName = "Enter Product Code";
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,x => ExecuteOKCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        #endregion

        #region Public Properties

        #region OKCommand

        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> OKCommand
        {
            get;
            private set;
        }

        private void ExecuteOKCommand()
        {
            try
            {  
                // Closes the workspace before the popup, with true marking acceptance; nothing is
                // saved here.
                CloseWorkSpaceCommand.Execute(true);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
            }
        }

        #endregion

        #region CancelCommand
		
		private bool CanExecuteCancelCommand
		{
		    get { return true; }
		}
		
		public SimpleCommand<Object, Object> CancelCommand
		{
		    get;
		    private set;
		}
		
		private void ExecuteCancelCommand()
		{
		    try
		    {
                // Same closing sequence as OK, with false marking cancellation.
                CloseWorkSpaceCommand.Execute(false);
		        CloseActivePopUpCommand.Execute(false);
            }
		    catch (Exception ex)
		    {
		        ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
		        _messageBoxService.ShowError(ex.Message);
		        CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
		    }
		}
		
		#endregion
        #endregion

        #region Public Properties
        public DOProduct CurrentProduct
        {
            // Never returns null: a read with no product creates an empty DOProduct, without
            // raising a change notification, so bound fields always have an instance.
            get { return _currentProduct?? (_currentProduct = new DOProduct()); }
            set
            {
                if (_currentProduct == value)
                {
                    return;
                }
                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }
        #endregion
    }
}
