/*
 * View model for the dialog that selects stocktake items. It lazily creates batch preferences
 * whose three "To" fields default to "ZZZZZ", and a product type list fetched from the client
 * products helper with two extra entries in front. The OK command is always enabled; it closes the
 * workspace and then the popup, and any exception is shown and logged. The constructor makes the
 * view model non-floating and sets its display name.
 */
using System;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using Infusion.DataObjects.Products;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Helpers;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities;


namespace Infusion.ViewModels
{
    [ExportViewModel("SelectStocktakeItemsViewModel", true)]
    public class SelectStocktakeItemsViewModel : InfViewModelBase
    {
        #region Public Properties

        private DOProductStocktakeBatchPrefs _currentBatchPrefs;
        public static readonly PropertyChangedEventArgs _currentBatchPrefsEventArgs =  InfObservableHelper.CreateArgs<SelectStocktakeItemsViewModel>(x => x.CurrentBatchPrefs);
        /// <summary>
        /// On first read, with nothing assigned, a new preferences object is created with
        /// ProdCodeTo, ProdGroupTo and ProdSubGroupTo set to "ZZZZZ"; the other fields keep the new
        /// object's defaults.
        /// </summary>
        public DOProductStocktakeBatchPrefs CurrentBatchPrefs
        { 
             get 
             { 
                 if (_currentBatchPrefs == null)
                 {
                     _currentBatchPrefs = new DOProductStocktakeBatchPrefs();
                     _currentBatchPrefs.ProdCodeTo = "ZZZZZ";
                     _currentBatchPrefs.ProdGroupTo = "ZZZZZ";
                     _currentBatchPrefs.ProdSubGroupTo = "ZZZZZ";
                 }

                 return _currentBatchPrefs; 
             } 
             set
             {
                 if (_currentBatchPrefs == value)
                     return;
                 _currentBatchPrefs = value;
                 NotifyPropertyChanged(_currentBatchPrefsEventArgs);
             } 
        }

        private ObservableCollection<DOProductType> _productTypes; 
        public static readonly PropertyChangedEventArgs _productTypesEventArgs = InfObservableHelper.CreateArgs<SelectStocktakeItemsViewModel>(x => x.ProductTypes);
        public ObservableCollection<DOProductType> ProductTypes
        {
            get
            {
                if (_productTypes == null)
                {
                    List<DOProductType> productTypes = CurrentClientHelper.ClientProducts.GetProductTypes(false);
                    // Both entries go in at index 0, so the later one ends up first: the list
                    // becomes "** All **" (ID 0), "** Unassigned **" (ID -1), then the fetched
                    // types.
                    productTypes.Insert(0, new DOProductType() { ProductTypeID = -1, Code = "** Unassigned **" });
                    productTypes.Insert(0, new DOProductType() { ProductTypeID = 0, Code = "** All **" });
                    _productTypes = new ObservableCollection<DOProductType>(productTypes);
                }

                return _productTypes;
            }
            set
            {
                if (_productTypes == value)
                    return;
                _productTypes = value;
                NotifyPropertyChanged(_productTypesEventArgs);
            }
        }
        #endregion

        #region Command Definitions
        public Cinch.SimpleCommand<object, object> OKCommand { get; private set; }

        private bool CanExecuteOKCommand
        {
            // Always true, so OK never waits on any selection.
            get { return true; }
        }

        private void ExecuteOKCommand()
        {
            try
            {
                // The workspace closes before the popup; if the first call throws, the popup stays
                // open and the error is handled below.
                CloseWorkSpaceCommand.Execute(true);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // After ExceptionHelper.CheckExceptionType with GlobalException returns, the
                // message is shown and the exception is logged as an Error.
                CommonUtilities.Helpers.ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Error);
            }
        }
        #endregion
    
        #region Constructor
        /// <summary>
        /// Used by MEF
        /// </summary>
        public SelectStocktakeItemsViewModel()
        {
            // Marks the view as neither floating nor able to float.
            IsFloat = false;
            CanFloat = false;

            DisplayName = "Select Stocktake Items";
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }
        #endregion
    }
}
