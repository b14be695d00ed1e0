/*
 * Lets a user list, add, edit, soft-delete and choose the primary barcode of one product. Each
 * command changes a barcode, saves it through CurrentClientHelper.ClientProducts.SaveBarcode, and
 * then calls RefreshBarcodes. RefreshBarcodes reloads the list for ProductID and
 * IncludeInactiveBarcodes, and FindAndSetPrimary then restores SelectedBarcode and PrimaryBarcode
 * from the loaded IsPrimary flags. Setting ProductID or IncludeInactiveBarcodes also reloads the
 * list. The add and edit dialogs validate the entered text with uniqueness rules. Every command
 * catches exceptions, shows the message and logs it as a client error.
 */
#region Imports

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared creation policy gives each import its own instance, so selection and list state
    /// are not shared between views.
    /// </summary>
    [ExportViewModel("ProductBarcodesViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProductBarcodesViewModel : InfEditableValidatingViewModelBase
    {
        #region Data

        //True unique rule
        SimpleRule _uniqueEditRule;

        /// <summary>
        /// Static, so every construction replaces it for all instances. Its delegate reads no
        /// instance state and passes 0 where the edit rule passes the edited barcode's id.
        /// </summary>
        static SimpleRule _uniqueAddRule;


        int _productID;
        /// <summary>
        /// Created once per type and reused on every notification, so each change does not build
        /// new event args.
        /// </summary>
        public static readonly PropertyChangedEventArgs _productIDEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.ProductID);
        bool _includeInactiveBarcodes;
        public static readonly PropertyChangedEventArgs _includeInactiveBarcodesEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.IncludeInactiveBarcodes);
        ObservableCollection<DOProductBarcode> _productBarcodes;
        public static readonly PropertyChangedEventArgs _productBarcodesEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.ProductBarcodes);
        DOProductBarcode _selectedBarcode;
        public static readonly PropertyChangedEventArgs _selectedBarcodeEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.SelectedBarcode);
        DOProductBarcode _primaryBarcode;
        public static readonly PropertyChangedEventArgs _primaryBarcodeEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.PrimaryBarcode);

        string _productDescription;
        public static readonly PropertyChangedEventArgs _productDescriptionEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.ProductDescription);
        bool _isAddOrEditMode;
        public static readonly PropertyChangedEventArgs _isAddOrEditModeEventArgs = ObservableHelper.CreateArgs<ProductBarcodesViewModel>(x => x.IsAddOrEditMode);

        #endregion

        #region Construction

        public ProductBarcodesViewModel()
        {
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            SetPrimaryCommand = new SimpleCommand<object, object>(x => CanExecuteSetPrimaryCommand, x => ExecuteSetPrimaryCommand());
            // This runs before ProductID is set, so the first load uses ProductID 0. Setting
            // ProductID later loads the real list.
            InitialiseViewModel();

            DisplayName = "Product Barcodes";

            // The delegate returns true when the rule is broken, which is when the barcode is not
            // unique. Empty or whitespace text never breaks it. It reads SelectedBarcode at
            // validation time, so it relies on the edit command's non-null selection.
            _uniqueEditRule = new SimpleRule("DataValue", "The barcode is not unique.",
                domainObject =>
                {
                    bool retVal = false;
                    // The cast assumes the rule is attached to a DataWrapper<string>, as the
                    // dialog's Description field is.
                    DataWrapper<string> bvm = (DataWrapper<string>)domainObject;
                    if (!string.IsNullOrWhiteSpace(bvm.DataValue))
                    {
                        retVal = !CurrentClientHelper.ClientProducts.IsBarcodeUnique(bvm.DataValue, SelectedBarcode.BarcodeID);
                    }

                    return retVal;
                });

            _uniqueAddRule = new SimpleRule("DataValue", "The barcode is not unique.",
                domainObject =>
                {
                    bool retVal = false;
                    DataWrapper<string> bvm = (DataWrapper<string>)domainObject;
                    if (!string.IsNullOrWhiteSpace(bvm.DataValue))
                    {
                        retVal = !CurrentClientHelper.ClientProducts.IsBarcodeUnique(bvm.DataValue, 0);
                    }

                    return retVal;
                });
        }
        #endregion

        #region AddCommandManager
        private bool CanExecuteAddCommand { get { return true; } }
        public SimpleCommand<object, object> AddCommand { get; private set; }

        private void ExecuteAddCommand()
        {
            try
            {
                var enterDescVm = new EnterDescriptionViewModel();
                enterDescVm.CurrentViewMode = ViewMode.AddMode;
                enterDescVm.DisplayName = "Add Product Barcode";
                // The rule is added to a fresh dialog model each time, so rules do not pile up
                // across dialogs.
                enterDescVm.Description.AddRule(_uniqueAddRule);

                bool? retVal = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDescVm);
                // A null result (dialog closed without a result) is treated like cancel. Nothing
                // is saved.
                if (retVal.HasValue && retVal.Value)
                {
                    //Add a new barcode for this product.
                    DOProductBarcode barcode = new DOProductBarcode();
                    barcode.Barcode = enterDescVm.Description.DataValue;
                    barcode.ProductID = ProductID;

                    // With an empty loaded list, the first added barcode becomes primary, so a
                    // product with barcodes gets a primary from the start.
                    if (ProductBarcodes.Count == 0) barcode.IsPrimary = true;

                    CurrentClientHelper.ClientProducts.SaveBarcode(barcode);

                    RefreshBarcodes();
                }
            }
            catch (global::System.Exception ex)
            {
                // Each command handles errors the same way: the exception type is checked, the
                // message is shown, then it is logged under EventCategory.ClientError.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientError);
            }
        }

        #endregion

        #region EditCommandManager
        private bool CanExecuteEditCommand { get { return !(SelectedBarcode == null); } }
        public SimpleCommand<object, object> EditCommand { get; private set; }

        private void ExecuteEditCommand()
        {
            try
            {
                var enterDescVm = new EnterDescriptionViewModel();
                enterDescVm.CurrentViewMode = ViewMode.EditMode;
                enterDescVm.DisplayName = "Edit Product Barcode";
                enterDescVm.Description.DataValue = SelectedBarcode.Barcode;
                enterDescVm.Description.AddRule(_uniqueEditRule);

                bool? retVal = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDescVm);
                if (retVal.HasValue && retVal.Value)
                {
                    // The loaded object is changed in place before saving. The refresh afterwards
                    // replaces it with a reloaded copy.
                    SelectedBarcode.Barcode = enterDescVm.Description.DataValue;
                    CurrentClientHelper.ClientProducts.SaveBarcode(SelectedBarcode);

                    RefreshBarcodes();
                }
            }
            catch (global::System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientError);
            }
        }

        #endregion

        #region DeleteCommandManager
        private bool CanExecuteDeleteCommand { get { return !(SelectedBarcode == null); } }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                // Deletion is a flag saved with the barcode, not a removal. Whether it still shows
                // after refresh depends on IncludeInactiveBarcodes.
                SelectedBarcode.IsDeleted = true;
                int newPrimaryIndex = -1;

                // A deleted primary hands the role to a neighbour in the list as it was before the
                // refresh. Index 0 passes it to index 1, and any other index passes it to the one
                // before. For example, in a list of three, deleting index 2 makes index 1 primary.
                if (SelectedBarcode == PrimaryBarcode)
                {
                    SelectedBarcode.IsPrimary = false;
                    PrimaryBarcode = null;
                    int deletedIndex = ProductBarcodes.IndexOf(SelectedBarcode);
                    newPrimaryIndex = deletedIndex == 0 ? 1 : deletedIndex - 1;
                }

                CurrentClientHelper.ClientProducts.SaveBarcode(SelectedBarcode);

                // This guards the neighbour index. A lone barcode at index 0 yields 1, which fails
                // when the count is 1, so no new primary is set. A barcode not found in the list
                // gives -1, then -2, which is also skipped.
                if (newPrimaryIndex >= 0 && newPrimaryIndex < ProductBarcodes.Count)
                {
                    ProductBarcodes[newPrimaryIndex].IsPrimary = true;
                    CurrentClientHelper.ClientProducts.SaveBarcode(ProductBarcodes[newPrimaryIndex]);
                }

                RefreshBarcodes();
            }
            catch (global::System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientError);
            }
        }

        #endregion

        #region SetPrimaryCommandManager

        private bool CanExecuteSetPrimaryCommand { get { return !(SelectedBarcode == null); } }
        public SimpleCommand<object, object> SetPrimaryCommand { get; private set; }

        void ExecuteSetPrimaryCommand()
        {
            try { SetCurrentAsPrimary(true); }
            catch (global::System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientError);
            }
        }

        #endregion

        #region SaveCommandManager

        private bool CanExecuteSaveCommand { get { return true; } }
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        void ExecuteSaveCommand()
        {
            try
            {
                // Re-saves every loaded barcode, including ones the user has not changed.
                foreach (var pb in ProductBarcodes)
                {
                    CurrentClientHelper.ClientProducts.SaveBarcode(pb);
                }
            }
            catch (global::System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientError);
            }
        }

        #endregion

        #region Properties

        public int ProductID
        {
            get { return _productID; }
            set
            {
                if (_productID == value)
                    return;

                _productID = value;
                NotifyPropertyChanged(_productIDEventArgs);
                // The equality guard above stops repeated assignment of the same id from reloading
                // the list.
                RefreshBarcodes();
            }
        }

        public bool IncludeInactiveBarcodes
        {
            get { return _includeInactiveBarcodes; }
            set
            {
                if (_includeInactiveBarcodes == value)
                    return;

                _includeInactiveBarcodes = value;
                NotifyPropertyChanged(_includeInactiveBarcodesEventArgs);
                RefreshBarcodes();
            }
        }

        public ObservableCollection<DOProductBarcode> ProductBarcodes
        {
            get { return _productBarcodes; }
            set
            {
                if (_productBarcodes == value)
                    return;

                _productBarcodes = value;
                NotifyPropertyChanged(_productBarcodesEventArgs);
            }
        }

        public DOProductBarcode SelectedBarcode
        {
            get { return _selectedBarcode; }
            set
            {
                if (_selectedBarcode == value)
                    return;

                _selectedBarcode = value;
                NotifyPropertyChanged(_selectedBarcodeEventArgs);
            }
        }

        public DOProductBarcode PrimaryBarcode
        {
            get { return _primaryBarcode; }
            set
            {
                if (_primaryBarcode == value)
                    return;

                _primaryBarcode = value;
                NotifyPropertyChanged(_primaryBarcodeEventArgs);
            }
        }

        public string ProductDescription
        {
            get { return _productDescription; }
            set
            {
                if (_productDescription == value)
                    return;

                _productDescription = value;
                NotifyPropertyChanged(_productDescriptionEventArgs);
            }
        }

        public bool IsAddOrEditMode
        {
            get
            {
                // The getter recomputes the field from CurrentViewMode on every read. The setter
                // therefore compares against the last computed value and raises a notification
                // only when that differs.
                _isAddOrEditMode = (CurrentViewMode == ViewMode.EditMode || CurrentViewMode == ViewMode.AddMode);
                return _isAddOrEditMode;
            }
            set
            {
                if (_isAddOrEditMode == value)
                    return;

                _isAddOrEditMode = value;
                NotifyPropertyChanged(_isAddOrEditModeEventArgs);
            }
        }

        #endregion

        #region Methods

        void InitialiseViewModel()
        {
            RefreshBarcodes();
        }

        void RefreshBarcodes()
        {
            // A new collection instance is assigned, so bindings are told through the
            // ProductBarcodes change rather than through collection events. SelectedBarcode and
            // PrimaryBarcode still reference objects from the old list until FindAndSetPrimary
            // replaces them.
            ProductBarcodes = new ObservableCollection<DOProductBarcode>(CurrentClientHelper.ClientProducts.GetProductBarcodes(ProductID, IncludeInactiveBarcodes));
            FindAndSetPrimary();
        }

        /// <summary>
        /// Expects SelectedBarcode to be set, as the primary command's CanExecute ensures. It does
        /// nothing when SelectedBarcode already equals PrimaryBarcode.
        /// </summary>
        void SetCurrentAsPrimary(bool saveChanges)
        {
            if (PrimaryBarcode == null || !PrimaryBarcode.Equals(SelectedBarcode))
            {
                if (PrimaryBarcode != null)
                {
                    // The old primary loses its flag and star image first, so only one loaded
                    // barcode shows as primary.
                    PrimaryBarcode.PrimaryImage = string.Empty;
                    PrimaryBarcode.IsPrimary = false;
                    if (saveChanges)
                        CurrentClientHelper.ClientProducts.SaveBarcode(PrimaryBarcode);
                }

                PrimaryBarcode = SelectedBarcode;
                PrimaryBarcode.IsPrimary = true;
                PrimaryBarcode.PrimaryImage = "/Resources/Images/Common/Star.png";
                if (saveChanges)
                    CurrentClientHelper.ClientProducts.SaveBarcode(PrimaryBarcode);

                // Only the saving path refreshes. The refresh calls this method again through
                // FindAndSetPrimary with saveChanges false, which changes flags in memory only, so
                // there is no loop.
                if (saveChanges)
                    RefreshBarcodes();
            }
        }

        /// <summary>
        /// Walks the loaded list and makes every IsPrimary barcode the selection and primary in
        /// turn. If several are flagged, the last one wins and the earlier ones lose their flag in
        /// memory only. If none is flagged, SelectedBarcode and PrimaryBarcode keep their previous
        /// objects.
        /// </summary>
        void FindAndSetPrimary()
        {
            foreach (var pb in ProductBarcodes)
            {
                if (pb.IsPrimary)
                {
                    SelectedBarcode = pb;
                    SetCurrentAsPrimary(false);
                }
                else
                {
                    // Clears any star image on non-primary barcodes, so the image follows the
                    // IsPrimary flag after each load.
                    pb.PrimaryImage = string.Empty;
                }
            }
        }

        #endregion
    }
}
