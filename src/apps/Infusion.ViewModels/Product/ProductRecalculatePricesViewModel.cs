/*
 * Runs a kitset price recost, recalculation, or both, either for CurrentProduct alone when
 * IsSingleMode is set or for all kitsets. SelectedType chooses which operations run. It starts
 * from the user's stored preference and writes each change back to it. The OK command runs the
 * chosen work under a progress window, broadcasts a product refresh message, reports the outcome
 * and closes the popup.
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
using System.Data;

namespace Infusion.ViewModels
{
    [ExportViewModel("ProductRecalculatePricesViewModel")]
    public class ProductRecalculatePricesViewModel : InfViewModelBase
    {
        #region Data

        private ProductPricesType _selectedType;
        public static readonly PropertyChangedEventArgs _selectedTypeEventArgs = InfObservableHelper.CreateArgs<ProductRecalculatePricesViewModel>(x => x.SelectedType);

        private bool _isSingleMode;
        public static readonly PropertyChangedEventArgs _isSingleModeEventArgs = InfObservableHelper.CreateArgs<ProductRecalculatePricesViewModel>(x => x.IsSingleMode);

        private DOProduct _currentProduct;
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = InfObservableHelper.CreateArgs<ProductRecalculatePricesViewModel>(x => x.CurrentProduct);

        #endregion

        #region Ctor

        public ProductRecalculatePricesViewModel()
        {
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,x => ExecuteOKCommand());
            // Assigned to the field, not the property, so loading the preference neither writes it
            // back nor raises a change notification.
            _selectedType = CurrentUserSession.UserPreferenceContext.Products_KitsetRepriceType;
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
                bool recost = false;
                bool recalculate = false;

                // Turns SelectedType into two flags. A value other than the three handled leaves
                // both false, and the service is still called.
                switch (SelectedType)
                {
                    case ProductPricesType.Recalculate:
                        recalculate = true;
                        break;
                    case ProductPricesType.Recost:
                        recost = true;
                        break;
                    case ProductPricesType.Both:
                        recalculate = true;
                        recost = true;
                        break;
                }

                IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog");
                progressContext.UpdateStatus("Recalculating Kitset Prices. Please wait ...");
                // The service call and the refresh broadcast run inside the progress job; the
                // broadcast is reached only if the service call returns without throwing.
                progressContext.StartJob(() =>
                    {
                        if (IsSingleMode)
                        {
                            // Single mode uses CurrentProduct, so the caller must set it before
                            // OK; the all-kitsets branch ignores it.
                            CurrentClientHelper.ClientProducts.RecostAndCalculateKitset(recost,recalculate, CurrentProduct);
                        }
                        else
                        {
                            CurrentClientHelper.ClientProducts.RecostAndCalculateKitsets(recost, recalculate);
                        }
                        Mediator.Instance.NotifyColleagues("Products.RefreshProductsMessage", true);
                    }, true);

                progressContext.ShowDialog();
                // The outcome is judged from the progress context's Error once the dialog has
                // closed.
                if (progressContext.Error == null)
                {
                    _messageBoxService.ShowInformation("Kitset price recalculation was successful.");
                }
                else
                {
                    _messageBoxService.ShowError(string.Format("There was a problem recalculating kitset prices.",
                                                                Environment.NewLine));
                }
                // The popup closes after both the success and the failure message; it is skipped
                // only when an exception reaches the catch block.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                // An exception raised while setting up or showing the progress window is shown to
                // the user and logged through the audit service.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
            }
        }

        #endregion
        
        #endregion

        #region Public Properties

        #region SelectedType

        public virtual ProductPricesType SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType == value)
                {
                    return;
                }
                _selectedType = value;
                // Persists the choice to the user's preferences so the next instance starts with
                // it.
                CurrentUserSession.UserPreferenceContext.Products_KitsetRepriceType = SelectedType;
                NotifyPropertyChanged(_selectedTypeEventArgs);
            }
        }

        #endregion

        #region IsSingleMode
        public bool IsSingleMode
        {
            get { return _isSingleMode; }
            set
            {
                if (_isSingleMode == value)
                {
                    return;
                }
                _isSingleMode = value;
                NotifyPropertyChanged(_isSingleModeEventArgs);
            }
        }
        #endregion

        #region CurrentProduct
        public virtual DOProduct CurrentProduct
        {
            get { return _currentProduct; }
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
        #endregion
    }
}
