/*
 * Backs the add, enquire and edit screen for a single product record. Assigning CurrentProduct
 * deep-copies it as a snapshot and spreads its fields into validated string wrappers, lookup
 * selections, pricing levels and setting flags. Saving copies those values back, validates the
 * wrappers and hands the product to the client product service. Moving from Lookup to Edit takes a
 * lock on the product code through the client audit service, and OnDispose releases it in Edit
 * mode. Opening a tab builds that tab's child view model or data on first visit, and the first,
 * previous, next and last commands walk the product list of the active ManageProductsViewModel,
 * saving first and skipping locked products when editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Financials;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Text;
using Infusion.ViewModels;
using System.Windows.Threading;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported under this name with a non-shared creation policy, so each import gets its own
    /// instance with its own wrappers, edit lock state and lazily built child view models.
    /// </summary>
    [ExportViewModel("AddEditProductViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditProductViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Snapshot of this instance's DataWrapper properties, taken once in the constructor and
        /// reused for mode switching, the overall IsValid check, error collection in ValidateForm
        /// and the begin, end and cancel edit forwarding.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Static rules shared by every instance; the unique rule reaches its owning view model
        /// through the wrapper's ParentViewModel, so one delegate serves all instances. Each
        /// delegate returns true for the condition its message describes.
        /// </summary>
        static SimpleRule _productCodeUniqueRule;
        static SimpleRule _productCodeEmptyRule;

        /// <summary>
        /// The values are the tab indexes that CurrentTabIndex casts straight to this enum. An
        /// index with no member, such as 1 or 3, becomes an unnamed value that the
        /// ProductSettingTab switch sends to default and loads nothing. Example: index 5 casts to
        /// Quantities and loads the balances.
        /// </summary>
        public enum ProductSettingTabs
        {
            Details = 0,
            Pricing = 2,
            Locations = 4,
            Quantities = 5,
            Transactions = 6,            
            Settings = 8,
            CustomFields = 10,
            PublicNotes = 12,
            InternalNotes = 14,
            Images = 16,
            Documents = 18,
            Back_Orders = 20,
            Purchase_Orders = 22,
            Serial_Numbers = 24,
            Kitsets = 26,
            Suppliers = 28,
            History = 30,
        }

        /// <summary>
        /// The wrappers are created before GetWrapperProperties runs, so the cached list is taken
        /// from populated properties. Rules are attached last and rely on the static constructor
        /// having built both rules before any instance exists.
        /// </summary>
        public AddEditProductViewModel()
        {
            ProductCode = new DataWrapper<string>(this, _productCodeChangeArgs);
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);
            PublicNotes = new DataWrapper<string>(this, _publicNotesChangeArgs);
            InternalNotes = new DataWrapper<string>(this, _internalNotesChangeArgs);
            PromptNotes = new DataWrapper<string>(this, _promptNotesChangeArgs);
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditProductViewModel>(this);

            // Only Save forwards its command parameter, which ExecuteSaveCommand reads as the
            // close flag; every other command ignores its parameter.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand(args: x));
            EditViewCommand = new SimpleCommand<object, object>(x => CanExecuteEditViewCommand, x => ExecuteEditViewCommand());
            OpenChangeAuditCommand = new SimpleCommand<object, object>(x => CanExecuteOpenChangeAuditCommand, x => ExecuteOpenChangeAuditCommand());
            ShowBarcodeCommand = new SimpleCommand<object, object>(x => CanExecuteShowBarcodeCommand, x => ExecuteShowBarcodeCommand());
            AddPromoCodeCommand = new SimpleCommand<object, object>(x => CanExecuteAddPromoCodeCommand, x => ExecuteAddPromoCodeCommand());

            NextEntityCommand = new SimpleCommand<object, object>(x => CanExecuteNextEntityCommand, x => ExecuteNextEntityCommand());
            LastEntityCommand = new SimpleCommand<object, object>(x => CanExecuteLastEntityCommand, x => ExecuteLastEntityCommand());
            FirstEntityCommand = new SimpleCommand<object, object>(x => CanExecuteFirstEntityCommand, x => ExecuteFirstEntityCommand());
            PreviousEntityCommand = new SimpleCommand<object, object>(x => CanExecutePreviousEntityCommand, x => ExecutePreviousEntityCommand());

            // The empty rule is added first; the unique rule's delegate also consults the empty
            // rule itself, so an empty code reports only the empty message.
            ProductCode.AddRule(_productCodeEmptyRule);
            ProductCode.AddRule(_productCodeUniqueRule);
        }

        /// <summary>
        /// The empty rule is assigned before the unique rule because the unique delegate calls
        /// _productCodeEmptyRule.ValidateRule. C# runs this static constructor before the first
        /// instance constructor, so the AddRule calls never receive null.
        /// </summary>
        static AddEditProductViewModel()
        {
            _productCodeEmptyRule = new SimpleRule("DataValue", "Product Code cannot be empty.", domainObject =>
            {
                DataWrapper<string> dataValue = (DataWrapper<string>)domainObject;
                // True for null or "", the case the message describes.
                return string.IsNullOrEmpty(dataValue.DataValue);
            });
            _productCodeUniqueRule = new SimpleRule("DataValue", "Product Code must be unique.", domainObject =>
            {
                DataWrapper<string> dataValue = (DataWrapper<string>)domainObject;
                bool valid = false;

                // Uniqueness is checked only for an editable, non-empty code. The CurrentViewMode
                // setter makes ProductCode read-only in Edit mode, so an existing product's code
                // is never sent for this check.
                if (dataValue.IsEditable && !_productCodeEmptyRule.ValidateRule(dataValue))
                {
                    // The cast gives null unless the wrapper's parent is this view model type; the
                    // next line dereferences it.
                    AddEditProductViewModel avm = dataValue.ParentViewModel as AddEditProductViewModel;
                    // Sends both the code and the current product's ID to the client product
                    // service and negates the answer, so the delegate returns true when the
                    // service reports the code as not unique.
                    valid = !avm.CurrentClientHelper.ClientProducts.IsProductCodeUnique(dataValue.DataValue, avm.CurrentProduct.ProductID);
                }
                return valid;
            });
        }

        #region SaveCommand

        /// <summary>
        /// Save is allowed in Add and Edit and refused in Lookup. MoveSelectEntity reads this too,
        /// to decide whether to save before moving to another product.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                return (_currentViewMode != ViewMode.Lookup) ? true : false;
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// A null parameter means save and close. Anything else must be a boxed bool; passing false
        /// saves and keeps the tab open.
        /// </summary>
        private void ExecuteSaveCommand(object args)
        {
            bool closeVm = true;

            if (args != null)
            {
                closeVm = (bool)args;
            }

            SaveProductInternal(closeVm);
        }

        /// <summary>
        /// Returns true only after the service save call completes. The screen values are copied
        /// into CurrentProduct before validation, so the product object holds the edits even when
        /// validation fails. A ValidationException is shown as information. Any other exception,
        /// including one from the copy step or the service, goes to the outer handler, where it is
        /// checked, logged to the client audit and shown as an error, and the method returns false.
        /// </summary>
        private bool SaveProductInternal(bool closeVm)
        {
            bool isSuccessful = false;

            try
            {
                using (new WaitCursor())
                {
                    ConvertViewModelToDataModel();
                    try
                    {
                        ValidateForm();
                        CurrentClientHelper.ClientProducts.SaveProduct(this.CurrentProduct);
                        // Reached only when ValidateForm did not throw and the service call
                        // returned.
                        isSuccessful = true;

                        if (closeVm)
                        {
                            // The refresh message goes out asynchronously before the workspace
                            // closes. MoveSelectEntity passes closeVm false so the tab stays open
                            // while it navigates.
                            Mediator.Instance.NotifyColleaguesAsync<Boolean>("Products.RefreshProductsMessage", true);
                            base.CloseWorkSpaceCommand.Execute(this);
                        }
                    }
                    catch (ValidationException validationEx)
                    {
                        _messageBoxService.ShowInformation(validationEx.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
                _messageBoxService.ShowError(ex.Message);
            }

            return isSuccessful;
        }

        #endregion

        #region EditViewCommand

        /// <summary>
        /// The edit toggle is offered only in Lookup, and only once CanEdit is true; CanEdit starts
        /// false.
        /// </summary>
        private bool CanExecuteEditViewCommand
        {
            get
            {
                if (_currentViewMode == ViewMode.Lookup && this.CanEdit)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> EditViewCommand { get; private set; }

        /// <summary>
        /// Entering Edit needs the product's lock. If AcquireLockByType2 returns false nothing
        /// changes and the view stays in Lookup. On success the full product is reloaded before the
        /// mode switch, so the CurrentProduct setter first names the tab "Enquire", and the
        /// CurrentViewMode setter then renames it "Edit" and locks the product code.
        /// </summary>
        private void ExecuteEditViewCommand()
        {
            using (new WaitCursor())
            {
                if (this.CurrentViewMode == ViewMode.Lookup)
                {
                    if (this.CurrentProduct != null)
                    {
                        if (this.CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOProduct).FullName, this.CurrentProduct.ProductCode))
                        {
                            CurrentProduct = this.CurrentClientHelper.ClientProducts.GetProductByProductIDFull(this.CurrentProduct.ProductID);
                            this.CurrentViewMode = ViewMode.Edit;
                        }
                    }
                }
                else
                {
                    // Any mode other than Lookup goes straight back to Lookup here. The command's
                    // CanExecute is false outside Lookup, so this runs only when the method is
                    // reached some other way.
                    this.CurrentViewMode = ViewMode.Lookup;
                }
            }
        }

        #endregion

        #region OpenChangeAudit
        private bool CanExecuteOpenChangeAuditCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> OpenChangeAuditCommand { get; private set; }
        /// <summary>
        /// Builds a fresh audit view model on each call, pointed at the current product object, and
        /// shows it as a modal dialog.
        /// </summary>
        private void ExecuteOpenChangeAuditCommand()
        {
            ChangeAuditViewModel catVM = new ChangeAuditViewModel();
            catVM.SelectedEntity = this.CurrentProduct;
            _uiVisualizerService.ShowDialog("Common.GenericWindow", catVM);
        }

        #endregion

        #region ShowBarcodeCommand

        private bool CanExecuteShowBarcodeCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ShowBarcodeCommand { get; private set; }
        /// <summary>
        /// Reuses the lazily created ProductBarcodesVM and fills it from the current product before
        /// showing it. After the dialog closes, the barcode list and primary barcode are copied
        /// back onto CurrentProduct whatever ShowDialog returned, so the next save carries them.
        /// Errors are shown and logged, not rethrown.
        /// </summary>
        private void ExecuteShowBarcodeCommand()
        {
            try
            {
                this.ProductBarcodesVM.ProductID = this.CurrentProduct.ProductID;
                this.ProductBarcodesVM.CurrentViewMode = this.CurrentViewMode;
                // Dialog heading is the code, a space, then the description, for example "ABC123
                // Widget".
                this.ProductBarcodesVM.ProductDescription = string.Format("{0} {1}", this.CurrentProduct.ProductCode, this.CurrentProduct.Description);
                _uiVisualizerService.ShowDialog("Common.GenericWindow", ProductBarcodesVM);

                this.CurrentProduct.Barcodes = this.ProductBarcodesVM.ProductBarcodes.ToList();
                this.CurrentProduct.PrimaryBarcode = this.ProductBarcodesVM.PrimaryBarcode;
            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region AddPromoCode

        /// <summary>
        /// Needs a non-Lookup mode and a selected pricing level, because the new promo is created
        /// for SelectedPricingLevel.PricingLevelID.
        /// </summary>
        private bool CanExecuteAddPromoCodeCommand
        {
            get
            {
                return (_currentViewMode != ViewMode.Lookup && _selectedPricingLevel != null) ? true : false;
            }
        }

        public SimpleCommand<object, object> AddPromoCodeCommand { get; private set; }
        /// <summary>
        /// Each call uses a new promo dialog view model, seeded with a promo the service creates
        /// for the selected level. Only a true dialog result refreshes the level's promotions;
        /// false or null leaves the list as it was.
        /// </summary>
        private void ExecuteAddPromoCodeCommand()
        {
            try
            {
                this.AddEditPromoCodeVM = new AddEditPromoCodeViewModel();
                this.AddEditPromoCodeVM.CurrentViewMode = this.CurrentViewMode;
                DOProductPricingPromo currentPromo = this.CurrentClientHelper.ClientProducts.CreateProductPricingPromo(SelectedPricingLevel.PricingLevelID);
                AddEditPromoCodeVM.CurrentPromo = currentPromo;

                bool? _dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", this.AddEditPromoCodeVM);

                if (_dialogResult.HasValue && _dialogResult.Value == true)
                {
                    // Reloads the level's whole promotion list from the service rather than
                    // appending currentPromo locally.
                    SelectedPricingLevel.PricingPromotions = this.CurrentClientHelper.ClientProducts.GetProductPricingPromosByEntityID(SelectedPricingLevel.PricingLevelID, this.CurrentProduct.ProductID, ProductPricingLevelType.Product, false);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region NextEntity

        /// <summary>
        /// Navigation needs the main window's current workspace to be exactly
        /// ManageProductsViewModel. GetType is compared, so a subclass does not match.
        /// MoveSelectEntity casts that workspace to reach the product collection view. Add mode is
        /// excluded. All four navigation commands use this same test.
        /// </summary>
        private bool CanExecuteNextEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageProductsViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> NextEntityCommand { get; private set; }
        /// <summary>
        /// Exceptions from MoveSelectEntity, including those from the save it may run first, are
        /// checked, shown and logged here.
        /// </summary>
        private void ExecuteNextEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Next);

            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region PreviousEntity

        /// <summary>
        /// Same workspace and mode test as the Next command.
        /// </summary>
        private bool CanExecutePreviousEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageProductsViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> PreviousEntityCommand { get; private set; }
        /// <summary>
        /// As Next, stepping backwards through the product list.
        /// </summary>
        private void ExecutePreviousEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Previous);

            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region FirstEntity

        /// <summary>
        /// Same workspace and mode test as the Next command.
        /// </summary>
        private bool CanExecuteFirstEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageProductsViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> FirstEntityCommand { get; private set; }
        /// <summary>
        /// When skipping locked products in Edit mode, MoveSelectEntity turns First into Next after
        /// the first step.
        /// </summary>
        private void ExecuteFirstEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.First);

            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region LastEntity

        /// <summary>
        /// Same workspace and mode test as the Next command.
        /// </summary>
        private bool CanExecuteLastEntityCommand
        {
            get
            {
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null &&
                    MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageProductsViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> LastEntityCommand { get; private set; }
        /// <summary>
        /// When skipping locked products in Edit mode, MoveSelectEntity turns Last into Previous
        /// after the first step.
        /// </summary>
        private void ExecuteLastEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Last);

            }
            catch (System.Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
            
        #endregion

        #region DataModelProperties

        /// <summary>
        /// Deep copy taken each time CurrentProduct changes. The type, group and subgroup setters
        /// check its matching objects before recalculating pricing defaults, so it must be set
        /// before any of those setters receives a non-null value.
        /// </summary>
        private DOProduct _originalProduct;
        private DOProduct _currentProduct;
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentProduct);

        /// <summary>
        /// The assigned value must not be null, since DeepClone is called on it. Assigning the same
        /// reference returns early, so a reload needs a new object, such as one from
        /// GetProductByProductIDFull. The snapshot is taken before ConvertDataModelToViewModel
        /// because the type, group and subgroup setters that method calls read _originalProduct.
        /// </summary>
        public DOProduct CurrentProduct
        {
            get
            {
                return _currentProduct;
            }
            set
            {
                if (_currentProduct == value)
                {
                    return;
                }

                _currentProduct = value;

                // Store original state
                _originalProduct = _currentProduct.DeepClone();

                //Populate property members
                ConvertDataModelToViewModel();

                //change tab header name
                if (_currentViewMode == ViewMode.Edit)
                {
                    // In Add mode neither branch runs, so the "Add Product" header set by
                    // CurrentViewMode stays. The header is built after the conversion, so it shows
                    // the new product's code and description.
                    SetDisplayName("Edit");
                }
                else if (_currentViewMode == ViewMode.Lookup)
                {
                    SetDisplayName("Enquire");
                }

                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }

        //This field holds current viewmode for this viewmodel
        private ViewMode _currentViewMode;

        /// <summary>
        /// Runs in this order: base and field are set, every wrapper is switched to the mode,
        /// per-mode adjustments are applied, a focus request is deferred, then the change is
        /// announced. There is no equality check, so assigning the same mode reruns everything,
        /// including the editing message in Edit.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                base.CurrentViewMode = value;
                _currentViewMode = value;

                // Runs before the Edit case sets ProductCode.IsEditable, so that later assignment
                // is the one that holds.
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        base.DisplayName = "Add Product";
                        break;
                    case ViewMode.Edit:
                        SetDisplayName("Edit");
                        // Locking the code in Edit also stops the uniqueness rule, which checks
                        // only editable wrappers.
                        this.ProductCode.IsEditable = false;
                        Mediator.Instance.NotifyColleagues<Boolean>("Products.EditingMessage", true);
                        // The two pricing enable getters depend on the mode, so they are announced
                        // again when Edit is entered.
                        this.NotifyPropertyChanged(isEditSellingPriceEnabledEventArgs);
                        this.NotifyPropertyChanged(isEditCostPriceEnabledEventArgs);
                        break;
                    case ViewMode.Lookup:
                        SetDisplayName("Enquire");
                        break;
                }

                // Posted at Loaded priority on the calling thread's dispatcher, so focus is
                // requested after pending loading work. An editable code, as in Add mode, gets
                // focus; otherwise Description does.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.ProductCode.IsEditable)
                    {
                        base.RaiseFocusEvent("ProductCode");
                    }
                    else
                    {
                        base.RaiseFocusEvent("Description");
                    }
                }), DispatcherPriority.Loaded);

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        private DOProductType _currentProductType;
        public static readonly PropertyChangedEventArgs _currentProductTypeEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentProductType);
        /// <summary>
        /// Pricing defaults are recalculated only when the new type is non-null, the snapshot
        /// product has a type, and the pricing levels have been built. The field _pricingLevels is
        /// tested rather than the property, so the test does not start the lazy load. Example: on
        /// the first product load in a new instance the type is assigned before PricingLevels,
        /// _pricingLevels is still null, and no defaults are computed.
        /// </summary>
        public DOProductType CurrentProductType
        {
            get
            {
                return _currentProductType;
            }
            set
            {
                if (_currentProductType == value)
                {
                    return;
                }

                _currentProductType = value;

                if (_currentProductType != null && _originalProduct.ProductTypeObject != null)
                {
                    if (_pricingLevels != null)
                    {
                        // The service receives the current levels plus the type ID, with zeros for
                        // the group and subgroup. Assigning the result through PricingLevels
                        // rebinds every level's method and recalculates it.
                        this.PricingLevels 
                            = new ObservableCollection<DOProductPricingLevel>(
                                this.CurrentClientHelper.ClientProducts.GetProductPricingLevelDefaults(
                                    this.PricingLevels.ToList<DOProductPricingLevel>(), 
                                    _currentProductType.ProductTypeID, 
                                    0, 
                                    0));
                    }
                }
                NotifyPropertyChanged(_currentProductTypeEventArgs);
            }
        }

        private DOProductGroup _currentProductGroup;
        public static readonly PropertyChangedEventArgs _currentProductGroupEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentProductGroup);
        /// <summary>
        /// Follows the type setter's rule for pricing defaults, passing the group ID in the middle
        /// slot. In Add mode it also copies the group's sales, purchase and closing stock accounts
        /// onto the product, which needs CurrentProduct to be set.
        /// </summary>
        public DOProductGroup CurrentProductGroup
        {
            get
            {
                return _currentProductGroup;
            }
            set
            {
                if (_currentProductGroup == value)
                {
                    return;
                }
                _currentProductGroup = value;

                if (_currentProductGroup != null && _originalProduct.ProductGroupObject != null)
                {
                    if (_pricingLevels != null)
                    {
                        this.PricingLevels
                            = new ObservableCollection<DOProductPricingLevel>(
                                this.CurrentClientHelper.ClientProducts.GetProductPricingLevelDefaults(
                                    this.PricingLevels.ToList<DOProductPricingLevel>(),
                                    0,
                                    _currentProductGroup.ProductGroupID,
                                    0));
                    }
                }

                if (CurrentViewMode == ViewMode.Add && _currentProductGroup != null)
                {
                    // Account defaults apply only while adding; an existing product keeps its
                    // accounts when its group changes.
                    CurrentProduct.SalesAccountObject = _currentProductGroup.SalesAccountObject;
                    CurrentProduct.PurchaseAccountObject = _currentProductGroup.PurchaseAccountObject;
                    CurrentProduct.ClosingStockAccountObject = _currentProductGroup.ClosingStockAccountObject;
                }
                NotifyPropertyChanged(_currentProductGroupEventArgs);
            }
        }

        private DOProductSubGroup _currentProductSubGroup;
        public static readonly PropertyChangedEventArgs _currentProductSubGroupEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentProductSubGroup);
        /// <summary>
        /// Follows the type setter's rule for pricing defaults, passing the subgroup ID in the last
        /// slot with zeros for type and group.
        /// </summary>
        public DOProductSubGroup CurrentProductSubGroup
        {
            get
            {
                return _currentProductSubGroup;
            }
            set
            {
                if (_currentProductSubGroup == value)
                {
                    return;
                }
                _currentProductSubGroup = value;

                if (_currentProductSubGroup != null && _originalProduct.ProductSubGroupObject != null)
                {
                    if (_pricingLevels != null)
                    {
                        this.PricingLevels
                            = new ObservableCollection<DOProductPricingLevel>(
                                this.CurrentClientHelper.ClientProducts.GetProductPricingLevelDefaults(
                                    this.PricingLevels.ToList<DOProductPricingLevel>(),
                                    0,
                                    0,
                                    _currentProductSubGroup.ProductSubGroupID));
                    }
                }
                NotifyPropertyChanged(_currentProductSubGroupEventArgs);
            }
        }
        #endregion

        #region HelperProperties

        private bool _canEdit;
        public static readonly PropertyChangedEventArgs _canEditEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CanEdit);
        /// <summary>
        /// Read here only by CanExecuteEditViewCommand, which allows Edit only when this is true.
        /// </summary>
        public Boolean CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                if (_canEdit == value)
                {
                    return;
                }
                _canEdit = value;
                NotifyPropertyChanged(_canEditEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _isInAddModeEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.IsInAddMode);
        /// <summary>
        /// Derived from the mode on every read.
        /// </summary>
        public Boolean IsInAddMode
        {
            get
            {
                return (this.CurrentViewMode == ViewMode.Add) ? true : false;
            }
        }

        #endregion

        #region General

        private DataWrapper<string> _productCode;

        private static readonly PropertyChangedEventArgs _productCodeChangeArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ProductCode);

        /// <summary>
        /// Carries the empty and unique rules attached in the constructor. It is made read-only in
        /// Edit mode, and its value goes into the tab header.
        /// </summary>
        public DataWrapper<string> ProductCode
        {
            get { return _productCode; }
            private set
            {
                if (_productCode == value)
                {
                    return;
                }
                _productCode = value;
                NotifyPropertyChanged(_productCodeChangeArgs);
            }
        }

        private DataWrapper<string> _description;
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.Description);

        public DataWrapper<string> Description
        {
            get { return _description; }
            private set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                NotifyPropertyChanged(_descriptionChangeArgs);
            }
        }

        private DataWrapper<string> _publicNotes;
        private static readonly PropertyChangedEventArgs _publicNotesChangeArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PublicNotes);

        public DataWrapper<string> PublicNotes
        {
            get { return _publicNotes; }
            private set
            {
                if (_publicNotes == value)
                {
                    return;
                }
                _publicNotes = value;
                NotifyPropertyChanged(_publicNotesChangeArgs);
            }
        }

        private DataWrapper<string> _internalNotes;
        private static readonly PropertyChangedEventArgs _internalNotesChangeArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.InternalNotes);

        public DataWrapper<string> InternalNotes
        {
            get { return _internalNotes; }
            private set
            {
                if (_internalNotes == value)
                {
                    return;
                }
                _internalNotes = value;
                NotifyPropertyChanged(_internalNotesChangeArgs);
            }
        }

        private DataWrapper<string> _promptNotes;
        private static readonly PropertyChangedEventArgs _promptNotesChangeArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PromptNotes);

        public DataWrapper<string> PromptNotes
        {
            get { return _promptNotes; }
            private set
            {
                if (_promptNotes == value)
                {
                    return;
                }
                _promptNotes = value;
                NotifyPropertyChanged(_promptNotesChangeArgs);
            }
        }

        private EntityCustomFieldViewModel _customFieldVM;
        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CustomFieldVM);
        /// <summary>
        /// Created on the first visit to the Custom Fields tab. On save,
        /// ConvertViewModelToDataModel copies its fields back only when it exists and its list is
        /// non-null.
        /// </summary>
        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                return _customFieldVM;
            }
            set
            {
                if (_customFieldVM == value)
                {
                    return;
                }
                _customFieldVM = value;
                NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }
        #endregion

        #region Notes
        private CombinedNotesViewModel _publicNotesViewModel;
        public static readonly PropertyChangedEventArgs _publicNotesViewModelEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PublicNotesVM);

        /// <summary>
        /// Built on the first visit to the Public Notes tab around the PublicNotes wrapper, and set
        /// to null whenever the product changes so the next visit rebuilds it.
        /// </summary>
        public CombinedNotesViewModel PublicNotesVM
        {
            get
            {
                return _publicNotesViewModel;
            }
            set
            {
                if (_publicNotesViewModel == value)
                {
                    return;
                }
                _publicNotesViewModel = value;
                NotifyPropertyChanged(_publicNotesViewModelEventArgs);
            }
        }

        private CombinedNotesViewModel _internalNotesViewModel;
        public static readonly PropertyChangedEventArgs _internalNotesViewModelEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.InternalNotesVM);

        /// <summary>
        /// Built on the first visit to the Internal Notes tab around the InternalNotes wrapper, and
        /// set to null whenever the product changes.
        /// </summary>
        public CombinedNotesViewModel InternalNotesVM
        {
            get
            {
                return _internalNotesViewModel;
            }
            set
            {
                if (_internalNotesViewModel == value)
                {
                    return;
                }
                _internalNotesViewModel = value;
                NotifyPropertyChanged(_internalNotesViewModelEventArgs);
            }
        }
        #endregion

        #region Images
        private ImagesViewModel _imagesVm;
        public static readonly PropertyChangedEventArgs _imagesVmEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ImagesVM);

        /// <summary>
        /// Built from the product's thumbnails on the first visit to the Images tab, and set to
        /// null whenever the product changes.
        /// </summary>
        public ImagesViewModel ImagesVM
        {
            get
            {
                return _imagesVm;
            }
            set
            {
                if (_imagesVm == value)
                {
                    return;
                }
                _imagesVm = value;
                NotifyPropertyChanged(_imagesVmEventArgs);
            }
        }
        #endregion

        #region Documents
        private DocumentsViewModel _documentsVM;
        public static readonly PropertyChangedEventArgs _documentsVMEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.DocumentsVM);

        /// <summary>
        /// Built from the product's documents on the first visit to the Documents tab, and set to
        /// null whenever the product changes.
        /// </summary>
        public DocumentsViewModel DocumentsVM
        {
            get
            {
                return _documentsVM;
            }
            set
            {
                if (_documentsVM == value)
                {
                    return;
                }
                _documentsVM = value;
                NotifyPropertyChanged(_documentsVMEventArgs);
            }
        }
        #endregion

        #region Product Barcode
        private ProductBarcodesViewModel _productBarcodesVM;
        public static readonly PropertyChangedEventArgs _productBarcodesVMEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ProductBarcodesVM);

        /// <summary>
        /// The getter creates the instance on first read without raising a notification.
        /// ConvertDataModelToViewModel does not reset it, so the same instance persists across
        /// products, and ExecuteShowBarcodeCommand refills it before each use.
        /// </summary>
        public ProductBarcodesViewModel ProductBarcodesVM
        {
            get
            {
                if (_productBarcodesVM == null)
                {
                    _productBarcodesVM = new ProductBarcodesViewModel();
                }
                return _productBarcodesVM;
            }
            set
            {
                if (_productBarcodesVM == value)
                {
                    return;
                }
                _productBarcodesVM = value;
                NotifyPropertyChanged(_productBarcodesVMEventArgs);
            }
        }
        #endregion

        #region Promo Codes
        private AddEditPromoCodeViewModel _addEditPromoCodeVM;
        public static readonly PropertyChangedEventArgs _addEditPromoCodeVMEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.AddEditPromoCodeVM);

        /// <summary>
        /// Replaced with a new instance on each run of AddPromoCodeCommand.
        /// </summary>
        public AddEditPromoCodeViewModel AddEditPromoCodeVM
        {
            get
            {
                return _addEditPromoCodeVM;
            }
            set
            {
                if (_addEditPromoCodeVM == value)
                {
                    return;
                }
                _addEditPromoCodeVM = value;
                NotifyPropertyChanged(_addEditPromoCodeVMEventArgs);
            }
        }
        #endregion

        #region Kitsets
        private ProductKitsetsViewModel _productKitsetsVM;
        public static readonly PropertyChangedEventArgs _productKitsetsVMEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ProductKitsetsVM);
        /// <summary>
        /// Built on the first visit to the Kitsets tab. On save, ConvertViewModelToDataModel reads
        /// the kitset type and item list from it when it exists.
        /// </summary>
        public ProductKitsetsViewModel ProductKitsetsVM
        {
            get
            {
                return _productKitsetsVM;
            }
            set
            {
                if (_productKitsetsVM == value)
                {
                    return;
                }
                _productKitsetsVM = value;
                NotifyPropertyChanged(_productKitsetsVMEventArgs);
            }
        }
        #endregion

        #region Transaction
        private ProductTransactionViewModel _transactionVM;
        public static readonly PropertyChangedEventArgs _transactionVMEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TransactionVM);

        /// <summary>
        /// Built for the current product on the first visit to the Transactions tab, and set to
        /// null whenever the product changes.
        /// </summary>
        public ProductTransactionViewModel TransactionVM
        {
            get
            {
                return _transactionVM;
            }
            set
            {
                if (_transactionVM == value)
                {
                    return;
                }
                _transactionVM = value;
                NotifyPropertyChanged(_transactionVMEventArgs);
            }
        }
        #endregion

        #region CurrentPrimaryBarcode
        private string _currentPrimaryBarcode;
        public static readonly PropertyChangedEventArgs _currentPrimaryBarcodeEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentPrimaryBarcode);

        /// <summary>
        /// A null or empty cached value is read again from the product's primary barcode on every
        /// get, which needs CurrentProduct and its PrimaryBarcode to be non-null. A non-empty value
        /// stays cached, and nothing in ConvertDataModelToViewModel clears it when the product
        /// changes.
        /// </summary>
        public string CurrentPrimaryBarcode
        {
            get
            {
                if (string.IsNullOrEmpty(_currentPrimaryBarcode))
                {
                    _currentPrimaryBarcode = this.CurrentProduct.PrimaryBarcode.Barcode;
                }
                return _currentPrimaryBarcode;
            }
            set
            {
                if (_currentPrimaryBarcode == value)
                {
                    return;
                }
                _currentPrimaryBarcode = value;
                NotifyPropertyChanged(_currentPrimaryBarcodeEventArgs);
            }
        }
        #endregion

        #region Pricing

        private ObservableCollection<DOProductPricingLevel> _pricingLevels;
        public static readonly PropertyChangedEventArgs _pricingLevelsEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PricingLevels);
        /// <summary>
        /// The getter copies the product's levels lazily without running the setter's logic, so a
        /// collection built by the getter is not recalculated. The setter gives each level its
        /// pricing method and read-only properties, then recalculates it. Enumerable.First throws
        /// InvalidOperationException when no method has the level's PricingMethodID. A null
        /// collection skips the loop but is still announced.
        /// </summary>
        public ObservableCollection<DOProductPricingLevel> PricingLevels
        {
            get
            {
                if (_pricingLevels == null)
                {
                    _pricingLevels = new ObservableCollection<DOProductPricingLevel>(this.CurrentProduct.PricingLevels); 
                }
                return _pricingLevels;
            }
            set
            {
                if (_pricingLevels == value)
                {
                    return;
                }

                _pricingLevels = value;

                if (_pricingLevels != null)
                {
                    foreach (DOProductPricingLevel level in _pricingLevels)
                    {
                        DOProductPricingMethod method = this.PricingMethods.First(x => x.ProductPricingMethodID == level.PricingMethodID);
                        level.SetReadOnlyPriceLevelProps(method);
                        RecalculatePricingLevel(level);
                    }
                }
                NotifyPropertyChanged(_pricingLevelsEventArgs);
            }
        }

        private List<string> _pricingDefaultSettings;
        public static readonly PropertyChangedEventArgs _pricingDefaultSettingsEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PricingDefaultSettings);

        /// <summary>
        /// Nine fixed labels, built once on first read and kept in this order.
        /// </summary>
        public List<string> PricingDefaultSettings
        {
            get
            {
                if (_pricingDefaultSettings == null)
                {
                    _pricingDefaultSettings = new List<string>();
                    _pricingDefaultSettings.Add("Manual Pricing");
                    _pricingDefaultSettings.Add("Markup");
                    _pricingDefaultSettings.Add("Margin");
                    _pricingDefaultSettings.Add("Sell1 less %");
                    _pricingDefaultSettings.Add("Sell1 plus %");
                    _pricingDefaultSettings.Add("Cost plus %");
                    _pricingDefaultSettings.Add("Cost plus $");
                    _pricingDefaultSettings.Add("Sell1 plus $");
                    _pricingDefaultSettings.Add("Sell1 minus $");
                }
                return _pricingDefaultSettings;
            }
            set
            {
                if (_pricingDefaultSettings == value)
                {
                    return;
                }
                _pricingDefaultSettings = value;
                NotifyPropertyChanged(_pricingDefaultSettingsEventArgs);
            }
        }


        private ObservableCollection<DOFinTaxGroup> _taxGroups;
        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxGroups);

        /// <summary>
        /// Loaded from the financial service on first read and kept for the life of this instance.
        /// </summary>
        public ObservableCollection<DOFinTaxGroup> TaxGroups
        {
            get
            {
                if (_taxGroups == null)
                {
                    _taxGroups = new ObservableCollection<DOFinTaxGroup>(this.CurrentClientHelper.ClientFinancial.GetTaxGroups(false));
                }
                return _taxGroups;
            }
            set
            {
                if (_taxGroups == value)
                {
                    return;
                }
                _taxGroups = value;
                NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        private DOProductPricingLevel _selectedPricingLevel;
        public static readonly PropertyChangedEventArgs _selectedPricingLevelEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.SelectedPricingLevel);

        /// <summary>
        /// Promotions are loaded only when missing. An empty list counts as missing, so a level
        /// with no promotions is fetched again on every selection. The fetch uses
        /// _currentProduct.ProductID, so a product must already be set.
        /// </summary>
        public DOProductPricingLevel SelectedPricingLevel
        {
            get
            {
                return _selectedPricingLevel;
            }
            set
            {
                if (_selectedPricingLevel == value)
                {
                    return;
                }
                _selectedPricingLevel = value;

                //Load up the promos if they aren't already loaded
                if (_selectedPricingLevel != null && (_selectedPricingLevel.PricingPromotions == null || _selectedPricingLevel.PricingPromotions.Count == 0))
                {
                    _selectedPricingLevel.PricingPromotions = this.CurrentClientHelper.ClientProducts.GetProductPricingPromosByEntityID(_selectedPricingLevel.PricingLevelID, _currentProduct.ProductID, ProductPricingLevelType.Product, false);
                }
                NotifyPropertyChanged(_selectedPricingLevelEventArgs);
            }
        }

        private ObservableCollection<DOProductPricingMethod> _pricingMethods;
        public static readonly PropertyChangedEventArgs _pricingMethodsEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.PricingMethods);

        /// <summary>
        /// Loaded once from the product service. The PricingLevels setter also reads it to match
        /// each level to its method.
        /// </summary>
        public ObservableCollection<DOProductPricingMethod> PricingMethods
        {
            get
            {
                if (_pricingMethods == null)
                {
                    _pricingMethods = new ObservableCollection<DOProductPricingMethod>(this.CurrentClientHelper.ClientProducts.GetProductPricingMethodsAllLite(false));
                }
                return _pricingMethods;
            }
            set
            {
                if (_pricingMethods == value)
                {
                    return;
                }
                _pricingMethods = value;
                NotifyPropertyChanged(_pricingMethodsEventArgs);
            }
        }

        private ObservableCollection<DOLookupInternal> _roundingLevels;
        public static readonly PropertyChangedEventArgs _roundingLevelsEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.RoundingLevels);

        /// <summary>
        /// Read from the cached internal lookups on first use.
        /// </summary>
        public ObservableCollection<DOLookupInternal> RoundingLevels
        {
            get
            {
                if (_roundingLevels == null)
                {
                    _roundingLevels = new ObservableCollection<DOLookupInternal>(this.CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.RoundToLevel));
                }
                return _roundingLevels;
            }
            set
            {
                if (_roundingLevels == value)
                {
                    return;
                }
                _roundingLevels = value;
                NotifyPropertyChanged(_roundingLevelsEventArgs);
            }
        }

        private String _taxInclusiveText;
        public static readonly PropertyChangedEventArgs _taxInclusiveTextEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxInclusiveText);

        /// <summary>
        /// The first read builds the label from the application's tax name and assigns it through
        /// the property, so that first get also raises PropertyChanged. With a tax name of VAT the
        /// text is "VAT Incl.".
        /// </summary>
        public String TaxInclusiveText
        {
            get
            {
                if (_taxInclusiveText == null)
                {
                    String taxName = CurrentApplicationSettingContext.Financials_TaxName;
                    TaxInclusiveText = String.Format("{0} Incl.", taxName);
                }
                return _taxInclusiveText;
            }
            set
            {
                if (_taxInclusiveText == value)
                {
                    return;
                }
                _taxInclusiveText = value;
                NotifyPropertyChanged(_taxInclusiveTextEventArgs);
            }
        }

        private String _taxExclusiveText;
        public static readonly PropertyChangedEventArgs _taxExclusiveTextEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxExclusiveText);

        /// <summary>
        /// Built the same way as TaxInclusiveText; with a tax name of VAT the text is "VAT Excl.".
        /// </summary>
        public String TaxExclusiveText
        {
            get
            {
                if (_taxExclusiveText == null)
                {
                    String taxName = CurrentApplicationSettingContext.Financials_TaxName;
                    TaxExclusiveText = String.Format("{0} Excl.", taxName);
                }
                return _taxExclusiveText;
            }
            set
            {
                if (_taxExclusiveText == value)
                {
                    return;
                }
                _taxExclusiveText = value;
                NotifyPropertyChanged(_taxExclusiveTextEventArgs);
            }
        }

        private string _taxCostPricesText;
        public static readonly PropertyChangedEventArgs _taxCostPricesTextEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TaxCostPricesText);
        /// <summary>
        /// Unlike the two labels above, the first read writes the field directly and raises no
        /// notification. With VAT the text is "Cost Prices Excluding VAT (Per Selling Unit)".
        /// </summary>
        public string TaxCostPricesText
        {
            get
            {
                if (_taxCostPricesText == null)
                {
                    String taxName = CurrentApplicationSettingContext.Financials_TaxName;
                    _taxCostPricesText = String.Format("Cost Prices Excluding {0} (Per Selling Unit)", taxName);
                }
                return _taxCostPricesText;
            }
            set
            {
                if (_taxCostPricesText == value)
                {
                    return;
                }
                _taxCostPricesText = value;
                NotifyPropertyChanged(_taxCostPricesTextEventArgs);
            }
        }

        private Double _currentTaxRate;
        public static readonly PropertyChangedEventArgs _currentTaxRateEventArgs
            = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentTaxRate);

        /// <summary>
        /// Every read asks the admin service for the rate at DateTime.Now for the session's default
        /// country and overwrites the field. A value given to the setter therefore lasts only until
        /// the next read, and each binding read makes a service call.
        /// </summary>
        public Double CurrentTaxRate
        {
            get
            {
                _currentTaxRate = this.CurrentClientHelper.ClientAdmin.GetCurrentTaxRate(DateTime.Now, this.CurrentClientHelper.ClientSecurity.GetDefaultCountry());
                return _currentTaxRate;
            }
            set
            {
                if (_currentTaxRate == value)
                {
                    return;
                }
                _currentTaxRate = value;
                NotifyPropertyChanged(_currentTaxRateEventArgs);
            }
        }

        private ObservableCollection<DOProductBalance> _balances;
        public static readonly PropertyChangedEventArgs _balancesEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.Balances);

        /// <summary>
        /// Null until the Locations or Quantities tab is visited, and reset to null whenever the
        /// product changes. On save it is copied to the product only when loaded.
        /// </summary>
        public ObservableCollection<DOProductBalance> Balances
        {
            get
            {
                return _balances;
            }
            set
            {
                if (_balances == value)
                {
                    return;
                }
                _balances = value;
                NotifyPropertyChanged(_balancesEventArgs);
            }
        }

        private List<DOLookupInternal> _productLabelScheduleTypes;
        public static readonly PropertyChangedEventArgs _productLabelScheduleTypesEventArgs
            = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ProductLabelScheduleTypes);

        /// <summary>
        /// Read from the cached internal lookups on first use.
        /// </summary>
        public List<DOLookupInternal> ProductLabelScheduleTypes
        {
            get
            {
                if (_productLabelScheduleTypes == null)
                {
                    _productLabelScheduleTypes = this.CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.ProductLabelScheduleType);
                }
                return _productLabelScheduleTypes;
            }
            set
            {
                if (_productLabelScheduleTypes == value)
                {
                    return;
                }
                _productLabelScheduleTypes = value;
                NotifyPropertyChanged(_productLabelScheduleTypesEventArgs);
            }
        }
        
        #endregion

        #region Setting

        private bool _stopAllSales;
        public static readonly PropertyChangedEventArgs _stopAllSalesEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.StopAllSales);
        /// <summary>
        /// Turning sales off is refused for a saved product (ID above zero) that has allocated
        /// quantities. In that case a message is shown, the field is set back to false, and
        /// PropertyChanged is still raised so the checkbox reads false again. Turning the flag back
        /// on is never checked. ConvertDataModelToViewModel writes the field directly, so loading a
        /// product skips this check and its message.
        /// </summary>
        public Boolean StopAllSales
        {
            get
            {
                return _stopAllSales;
            }
            set
            {
                if (_stopAllSales == value)
                {
                    return;
                }
                _stopAllSales = value;
                if (_stopAllSales && (this.CurrentProduct != null) && this.CurrentProduct.ProductID > 0
                    && this.CurrentClientHelper.ClientProducts.IsProductAllocated(this.CurrentProduct.ProductID))
                {
                    _messageBoxService.ShowInformation("Product sales cannot be stopped when there allocated quantities exist.");
                    _stopAllSales = !(_stopAllSales);
                }
                NotifyPropertyChanged(_stopAllSalesEventArgs);
            }
        }

        private bool _trackQuantities;
        public static readonly PropertyChangedEventArgs _trackQuantitiesEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TrackQuantities);
        /// <summary>
        /// MonitoredQuantityCheckboxChanged returns the value or its negation. Because the early
        /// return ensures the new value differs from the stored one, the negation is exactly the
        /// previous setting. A refused change therefore leaves the flag as it was while still
        /// notifying the view.
        /// </summary>
        public Boolean TrackQuantities
        {
            get
            {
                return _trackQuantities;
            }
            set
            {
                if (_trackQuantities == value)
                {
                    return;
                }
                _trackQuantities = MonitoredQuantityCheckboxChanged(value);
                NotifyPropertyChanged(_trackQuantitiesEventArgs);
            }
        }

        private bool _trackSoldSerialNumbers;
        public static readonly PropertyChangedEventArgs _trackSoldSerialNumbersEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TrackSoldSerialNumbers);
        /// <summary>
        /// Guarded by the same quantity and allocation check as TrackQuantities.
        /// </summary>
        public Boolean TrackSoldSerialNumbers
        {
            get
            {
                return _trackSoldSerialNumbers;
            }
            set
            {
                if (_trackSoldSerialNumbers == value)
                {
                    return;
                }
                _trackSoldSerialNumbers = MonitoredQuantityCheckboxChanged(value);
                NotifyPropertyChanged(_trackSoldSerialNumbersEventArgs);
            }
        }

        private bool _trackPurchasedSerialNumbers;
        public static readonly PropertyChangedEventArgs _trackPurchasedSerialNumbersEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.TrackPurchasedSerialNumbers);
        /// <summary>
        /// Guarded by the same quantity and allocation check as TrackQuantities.
        /// </summary>
        public Boolean TrackPurchasedSerialNumbers
        {
            get
            {
                return _trackPurchasedSerialNumbers;
            }
            set
            {
                if (_trackPurchasedSerialNumbers == value)
                {
                    return;
                }
                _trackPurchasedSerialNumbers = MonitoredQuantityCheckboxChanged(value);
                NotifyPropertyChanged(_trackPurchasedSerialNumbersEventArgs);
            }
        }

        private bool _allowMultipleSerialNumQuantities;
        public static readonly PropertyChangedEventArgs _allowMultipleSerialNumQuantitiesEventArgs = InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.AllowMultipleSerialNumQuantities);
        /// <summary>
        /// Guarded by the same quantity and allocation check as TrackQuantities.
        /// </summary>
        public Boolean AllowMultipleSerialNumQuantities
        {
            get
            {
                return _allowMultipleSerialNumQuantities;
            }
            set
            {
                if (_allowMultipleSerialNumQuantities == value)
                {
                    return;
                }
                _allowMultipleSerialNumQuantities = MonitoredQuantityCheckboxChanged(value);
                NotifyPropertyChanged(_allowMultipleSerialNumQuantitiesEventArgs);
            }
        }

        /// <summary>
        /// Attaches CurrentProduct to a level that has no product, asks the product service for a
        /// recalculated level, and copies its six price values onto the level passed in. The same
        /// object therefore stays in the bound collection. A null level, or no product to attach,
        /// leaves everything unchanged.
        /// </summary>
        public void RecalculatePricingLevel(DOProductPricingLevel pricingLevel)
        {
            if (pricingLevel != null)
            {
                if (pricingLevel.ProductObject == null)
                {
                    pricingLevel.ProductObject = this.CurrentProduct;
                }
                if (pricingLevel.ProductObject != null)
                {
                    DOProductPricingLevel priceLevel = this.CurrentClientHelper.ClientProducts.RecalculatePricingLevel(pricingLevel);

                    pricingLevel.Amount = priceLevel.Amount;
                    pricingLevel.PercentageDecimal = priceLevel.PercentageDecimal;
                    pricingLevel.PriceExclusive = priceLevel.PriceExclusive;
                    pricingLevel.PriceInclusive = priceLevel.PriceInclusive;
                    pricingLevel.MarginDecimal = priceLevel.MarginDecimal;
                    pricingLevel.MarkupDecimal = priceLevel.MarkupDecimal;
                }
            }
        }

        public void RecalculateAllPricingLevels()
        {
            // Iterates a ToList snapshot of the levels rather than the observable collection
            // itself.
            List<DOProductPricingLevel> pricingLevels = this.PricingLevels.ToList<DOProductPricingLevel>();
            foreach (var pLevel in pricingLevels)
            {
                RecalculatePricingLevel(pLevel);
            }
        }

        private bool _isEditCostPriceEnabled;
        public static readonly PropertyChangedEventArgs isEditCostPriceEnabledEventArgs =
             InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.IsEditCostPriceEnabled);
        /// <summary>
        /// Computed on every read: true outside Edit, and in Edit the negation of the session's
        /// cost-price role flag, so a true flag gives false. The CurrentViewMode setter raises this
        /// property's notification when Edit is entered.
        /// </summary>
        public Boolean IsEditCostPriceEnabled
        {
            get
            {
                Boolean isEditEnabled = true;
                if (CurrentViewMode == ViewMode.Edit)
                {
                    isEditEnabled = !CurrentUserSession.HasRoleProducts_Manage_Pricing_EditCostPrice;
                }
                return isEditEnabled;
            }
            set
            {
                if (this._isEditCostPriceEnabled == value)
                {
                    return;
                }
                this._isEditCostPriceEnabled = value;
                this.NotifyPropertyChanged(isEditCostPriceEnabledEventArgs);
            }
        }

        private bool _isEditSellingPriceEnabled;
        public static readonly PropertyChangedEventArgs isEditSellingPriceEnabledEventArgs =
             InfObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.IsEditSellingPriceEnabled);
        /// <summary>
        /// Computed on every read like IsEditCostPriceEnabled, but from the selling-price role
        /// flag.
        /// </summary>
        public Boolean IsEditSellingPriceEnabled
        {
            get
            {
                Boolean isEditEnabled = true;
                if (CurrentViewMode == ViewMode.Edit)
                {
                    isEditEnabled = !CurrentUserSession.HasRoleProducts_Manage_Pricing_EditSellingPrice;
                }
                return isEditEnabled;
            }
            set
            {
                if (this._isEditSellingPriceEnabled == value)
                {
                    return;
                }
                this._isEditSellingPriceEnabled = value;
                this.NotifyPropertyChanged(isEditSellingPriceEnabledEventArgs);
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Does nothing for a null product. Otherwise it drops the tab-owned data and child view
        /// models so the next tab visit rebuilds them for this product. It copies fields into the
        /// wrappers, assigns type, group and subgroup through their setters (which may compute
        /// pricing defaults), then replaces PricingLevels. The setting flags are written to their
        /// fields, which skips the allocation and quantity checks and their messages.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            if (CurrentProduct != null)
            {
                this.Balances = null;
                this.TransactionVM = null;
                this.PublicNotesVM = null;
                this.InternalNotesVM = null;
                this.ImagesVM = null;
                this.DocumentsVM = null;
                this.ProductKitsetsVM = null;

                this.ProductCode.DataValue = this.CurrentProduct.ProductCode;
                this.Description.DataValue = this.CurrentProduct.Description;
                this.CurrentProductType = this.CurrentProduct.ProductTypeObject;
                this.CurrentProductGroup = this.CurrentProduct.ProductGroupObject;
                this.CurrentProductSubGroup = this.CurrentProduct.ProductSubGroupObject;
                this.PublicNotes.DataValue = this.CurrentProduct.PublicNotes;
                this.InternalNotes.DataValue = this.CurrentProduct.InternalNotes;
                this.PromptNotes.DataValue = this.CurrentProduct.PromptNotes;
                // Assigned after type, group and subgroup, so the product's own levels replace any
                // defaults those setters produced; the setter then recalculates each level.
                this.PricingLevels = new ObservableCollection<DOProductPricingLevel>(this.CurrentProduct.PricingLevels);
                this._stopAllSales = this.CurrentProduct.StopAllSales;
                this._trackQuantities = this.CurrentProduct.TrackQuantities;
                this._trackPurchasedSerialNumbers = this.CurrentProduct.TrackPurchasedSerialNumbers;
                this._trackSoldSerialNumbers = this.CurrentProduct.TrackSoldSerialNumbers;
                this._allowMultipleSerialNumQuantities = this.CurrentProduct.AllowMultipleQtySerialNum;
                // CurrentTabIndex has no equality check, so assigning its current value reruns the
                // tab loader and rebuilds the open tab for the new product.
                this.CurrentTabIndex = this._currentTabIndex;
            }
        }

        /// <summary>
        /// Writes the screen state back to CurrentProduct. Data owned by lazily built tabs is
        /// copied only when that tab was built, so balances, kitset settings and custom fields
        /// otherwise stay as loaded. The setting flags are read from plain getters, so no checks
        /// run here.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            this.CurrentProduct.ProductCode = this.ProductCode.DataValue;
            this.CurrentProduct.Description = this.Description.DataValue;
            this.CurrentProduct.ProductTypeObject = this.CurrentProductType;
            this.CurrentProduct.ProductGroupObject = this.CurrentProductGroup;
            this.CurrentProduct.ProductSubGroupObject = this.CurrentProductSubGroup;
            this.CurrentProduct.PublicNotes = this.PublicNotes.DataValue;
            this.CurrentProduct.InternalNotes = this.InternalNotes.DataValue;
            this.CurrentProduct.PromptNotes = this.PromptNotes.DataValue;
            this.CurrentProduct.PricingLevels = this.PricingLevels.ToList<DOProductPricingLevel>();
            
            if(Balances != null)
            {
                this.CurrentProduct.Balances = Balances.ToList();
            }

            if (_productKitsetsVM != null)
            {
                this.CurrentProduct.KitsetType = _productKitsetsVM.KitsetType;
                // True when at least one kitset item exists; zero items give false even when a
                // kitset type is set.
                this.CurrentProduct.IsKitset = _productKitsetsVM.KitsetItems.Any();
            }
            
            this.CurrentProduct.StopAllSales = this.StopAllSales;
            this.CurrentProduct.TrackQuantities = this.TrackQuantities;
            this.CurrentProduct.TrackPurchasedSerialNumbers = this.TrackPurchasedSerialNumbers;
            this.CurrentProduct.TrackSoldSerialNumbers = this.TrackSoldSerialNumbers;
            this.CurrentProduct.AllowMultipleQtySerialNum = this.AllowMultipleSerialNumQuantities;

            if (_customFieldVM != null)
            {
                if (CustomFieldVM.CustomFields != null)
                {
                    this.CurrentProduct.CustomFields = CustomFieldVM.CustomFields.ToList<DOCustomFieldValue>();
                }
            }
        }

        /// <summary>
        /// Starts from IsValid, which covers base validity and all wrappers, then lists every
        /// broken rule of each invalid wrapper under a header line. Example: an empty code produces
        /// "Please address the following errors:" followed by "Product Code cannot be empty." on
        /// the next line. It throws ValidationException, which SaveProductInternal catches, and
        /// returns normally when everything is valid.
        /// </summary>
        private void ValidateForm()
        {
            bool valid = this.IsValid;

            StringBuilder sb = new StringBuilder("Please address the following errors:")
                .AppendLine();

            foreach (DataWrapperBase wrapper in this._cachedListOfDataWrappers)
            {
                if (!wrapper.IsValid)
                {
                    foreach (Rule vmPropertyRule in wrapper.GetBrokenRules())
                    {
                        sb.AppendLine(vmPropertyRule.Description);
                    }
                    valid = false;
                }
            }
            if (!valid)
            {
                throw new ValidationException(sb.ToString());
            }       
        }

        /// <summary>
        /// In Lookup it moves the product list's collection view, mirrors the new selection and
        /// loads the full product. In Add or Edit it saves first without closing, and a failed save
        /// means no movement. It then steps until a product's lock is acquired or the walk returns
        /// to the starting product. Example: list A, B, C while editing C, direction First: A is
        /// locked, so Next reaches B; B is locked, so Next reaches C, the original, and the loop
        /// stops.
        /// </summary>
        private void MoveSelectEntity(EntityNavigation direction)
        {
            DOProduct currentProduct = null;
            if (CurrentViewMode == ViewMode.Lookup)
            {
                using (new WaitCursor())
                {
                    ManageProductsViewModel manageProductsVM = this.MainVM.WorkspacesCV.CurrentItem as ManageProductsViewModel;

                    CommonFunctions.MoveEntity(direction, manageProductsVM.CollectionViewProducts);

                    currentProduct = manageProductsVM.CollectionViewProducts.CurrentItem as DOProduct;
                    manageProductsVM.SelectedProductResult = currentProduct;
                    CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(currentProduct.ProductID);
                }
            }
            else
            {
                if (CanExecuteSaveCommand)
                {
                    // Save first before navigating
                    if (SaveProductInternal(closeVm: false))
                    {
                        ManageProductsViewModel manageProductsVM = this.MainVM.WorkspacesCV.CurrentItem as ManageProductsViewModel;

                        DOProduct originalProduct = manageProductsVM.CollectionViewProducts.CurrentItem as DOProduct;
                        using (new WaitCursor())
                        {
                            do
                            {
                                CommonFunctions.MoveEntity(direction, manageProductsVM.CollectionViewProducts);
                                // After the first step, First becomes Next and Last becomes
                                // Previous, so skipping locked products continues inward from that
                                // end instead of jumping back to it.
                                direction = direction == EntityNavigation.First ? EntityNavigation.Next : direction == EntityNavigation.Last ? EntityNavigation.Previous : direction;
                                currentProduct = manageProductsVM.CollectionViewProducts.CurrentItem as DOProduct;
                                manageProductsVM.SelectedProductResult = currentProduct;
                            } while (currentProduct != originalProduct && !this.CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOProduct).FullName, currentProduct.ProductCode, true));
                        }

                        // The lock is requested again for the product the loop stopped on,
                        // including the original product, which the loop's exit test never tried
                        // to lock. On success the mode stays Edit and the product is reloaded in
                        // full.
                        if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOProduct).FullName, currentProduct.ProductCode, true))
                        {
                            Mediator.Instance.NotifyColleagues<Boolean>("Products.EditingMessage", true);
                            CurrentProduct = CurrentClientHelper.ClientProducts.GetProductByProductIDFull(currentProduct.ProductID);
                            return;
                        }
                        // When no lock is obtained, the list is moved back to the starting product
                        // and the view drops to Lookup; CurrentProduct is still the product just
                        // saved.
                        _messageBoxService.ShowInformation("All Products were locked and could not be edited.");
                        manageProductsVM.CollectionViewProducts.MoveCurrentTo(originalProduct);
                        CurrentViewMode = ViewMode.Lookup;
                    }
                }
            }
        }

        /// <summary>
        /// The format puts the product text before the mode through {1} ahead of {0}. Example: code
        /// "ABC" in Edit gives "ABC - Edit Product", and with code and description "ABC - Widget -
        /// Edit Product". Any other display type leaves DisplayName unchanged.
        /// </summary>
        private void SetDisplayName(string viewMode)
        {
            ProductDisplayType displayFormat = CurrentUserSession.UserPreferenceContext.Products_TabHeaderDisplayType;
            switch (displayFormat)
            {
                case ProductDisplayType.ProductCode:
                    base.DisplayName = String.Format("{1} - {0} Product", viewMode, this.ProductCode.DataValue);
                    break;

                case ProductDisplayType.ProductDescription:
                    base.DisplayName = String.Format("{1} - {0} Product", viewMode, this.Description.DataValue);
                    break;

                case ProductDisplayType.ProductCodeAndDescription:
                    base.DisplayName = String.Format("{1} - {2} - {0} Product", viewMode, this.ProductCode.DataValue, this.Description.DataValue);
                    break;
            }
        }
        #endregion

        #region OverriddenMethods
        /// <summary>
        /// Combines base validity with every cached wrapper; ValidateForm starts from this value.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        /// <summary>
        /// Acts only in Edit mode: it tells colleagues that editing has ended and releases the
        /// product's lock for the session user. A failed release is checked and logged but not
        /// shown.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (CurrentViewMode == ViewMode.Edit)
            {
                Mediator.Instance.NotifyColleagues<Boolean>("Products.EditingMessage", false);
                try
                {
                    this.CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOProduct).FullName, this.CurrentProduct.ProductCode, this.CurrentUserSession.User.UserID);
                }
                catch (System.Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
                }
            }
        }

        /// <summary>
        /// Returns the value unchanged for an unsaved product (ID zero or less), or for a saved one
        /// whose info object exists with zero in-stock quantity and no allocations. Otherwise it
        /// shows a message and returns the negation. The allocation service is called only when
        /// info exists and stock is zero. Example: ID 7 with InStockQuantity 3 is refused without a
        /// service call.
        /// </summary>
        private bool MonitoredQuantityCheckboxChanged(bool value)
        {
            bool returnValue = value;
            if (this.CurrentProduct != null && this.CurrentProduct.ProductID > 0
                && (this.CurrentProduct.ProductInfoObject == null
                    || this.CurrentProduct.ProductInfoObject.InStockQuantity != 0
                    || this.CurrentClientHelper.ClientProducts.IsProductAllocated(this.CurrentProduct.ProductID)))
            {
                _messageBoxService.ShowInformation("The Product Quantity and Allocated values must be zero for this to be changed.");
                returnValue = !(value);
            }
            return returnValue;
        }

        /// <summary>
        /// Begin, end and cancel edit each run the base step first and then forward the same step
        /// to every cached wrapper.
        /// </summary>
        protected override void OnBeginEdit()
        {
            base.OnBeginEdit();
            DataWrapperHelper.SetBeginEdit(this._cachedListOfDataWrappers);
        }

        protected override void OnEndEdit()
        {
            base.OnEndEdit();
            DataWrapperHelper.SetEndEdit(this._cachedListOfDataWrappers);
        }

        protected override void OnCancelEdit()
        {
            base.OnCancelEdit();
            DataWrapperHelper.SetCancelEdit(this._cachedListOfDataWrappers);
        }
        #endregion

        #region Tabs
        /// <summary>
        /// No equality check: every assignment casts the index to ProductSettingTabs and runs the
        /// tab loader. The backing field starts at 0, which is Details.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                return _currentTabIndex;
            }
            set
            {
                _currentTabIndex = value;
                ProductSettingTab = (ProductSettingTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }
        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.CurrentTabIndex);

        /// <summary>
        /// Loads a tab's content on first visit. Each child view model is created once per product,
        /// because ConvertDataModelToViewModel sets it back to null. It takes the view mode current
        /// at creation and is added to ChildVMs. Tabs whose case only breaks load nothing here.
        /// </summary>
        public ProductSettingTabs ProductSettingTab
        {
            get
            {
                return _productSettingTab;
            }
            set
            {
                _productSettingTab = value;
                switch (_productSettingTab)
                {
                    case ProductSettingTabs.Details:
                        break;
                    case ProductSettingTabs.Pricing:
                        break;
                    case ProductSettingTabs.Locations:
                    case ProductSettingTabs.Quantities:
                        // Locations and Quantities share one balances collection, fetched from the
                        // product service once per product.
                        if (Balances == null)
                        {
                            Balances = new ObservableCollection<DOProductBalance>(CurrentClientHelper.ClientProducts.GetProductBalances(this.CurrentProduct));
                        }
                        break;
                    case ProductSettingTabs.Transactions:
                        {
                            if (_transactionVM == null)
                            {
                                // The transaction view model receives the product object through
                                // its constructor, then the current mode.
                                TransactionVM = new ProductTransactionViewModel(CurrentProduct);
                                TransactionVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(TransactionVM);
                            }
                        }
                        break;
                    case ProductSettingTabs.CustomFields:
                        {
                            if (this.CustomFieldVM == null)
                            {
                                CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.Product);
                                // EntityID is set before GetCustomFields, so the fetch uses this
                                // product's ID.
                                CustomFieldVM.EntityID = CurrentProduct.ProductID;
                                CustomFieldVM.GetCustomFields();
                                CustomFieldVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(CustomFieldVM);
                            }
                            break;
                        }
                    case ProductSettingTabs.PublicNotes:
                        {
                            if (PublicNotesVM == null)
                            {
                                PublicNotesVM = new CombinedNotesViewModel(InfusionEntity.Product);
                                // Receives the same PublicNotes wrapper instance, so a change made
                                // through it reaches PublicNotes.DataValue, which
                                // ConvertViewModelToDataModel copies to the product on save.
                                PublicNotesVM.Notes = PublicNotes;
                                PublicNotesVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(PublicNotesVM);
                            }
                            break;
                        }
                    case ProductSettingTabs.InternalNotes:
                        {
                            if (InternalNotesVM == null)
                            {
                                InternalNotesVM = new CombinedNotesViewModel(InfusionEntity.Product);
                                // Receives the same InternalNotes wrapper instance, so a change
                                // made through it reaches InternalNotes.DataValue, which is copied
                                // back on save.
                                InternalNotesVM.Notes = InternalNotes;
                                InternalNotesVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(InternalNotesVM);
                            }
                        }
                        break; 
                    case ProductSettingTabs.Images:
                        {
                            if (ImagesVM == null)
                            {
                                ImagesVM = new ImagesViewModel(InfusionEntity.Product);
                                // The thumbnail collection is built over
                                // CurrentProduct.Thumbnails.
                                ImagesVM.Thumbnails = new ObservableCollectionWrapper<DOResource>(CurrentProduct.Thumbnails);
                                ImagesVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(ImagesVM);
                            }
                            break;
                        }
                    case ProductSettingTabs.Documents:
                        {
                            if (DocumentsVM == null)
                            {
                                DocumentsVM = new DocumentsViewModel(InfusionEntity.Product);
                                // The document collection is built over CurrentProduct.Documents.
                                DocumentsVM.Documents = new ObservableCollectionWrapper<DOResource>(CurrentProduct.Documents);
                                DocumentsVM.CurrentViewMode = CurrentViewMode;
                                ChildVMs.Add(DocumentsVM);
                            }
                            break;
                        }
                    case ProductSettingTabs.Back_Orders:
                        break;
                    case ProductSettingTabs.Purchase_Orders:
                        break;
                    case ProductSettingTabs.Serial_Numbers:
                        break;
                    case ProductSettingTabs.Kitsets:
                        {
                            if (_productKitsetsVM == null)
                            {
                                // The kitset view model is handed this view model and the current
                                // product; on save, its KitsetType and KitsetItems are read back.
                                ProductKitsetsVM = new ProductKitsetsViewModel(this);
                                ProductKitsetsVM.CurrentViewMode = CurrentViewMode;
                                ProductKitsetsVM.CurrentProduct = CurrentProduct;
                                ChildVMs.Add(ProductKitsetsVM);
                            }
                        }
                        break;
                    case ProductSettingTabs.Suppliers:
                        break;
                    case ProductSettingTabs.History:
                        break;
                    default:
                        break;
                }
                NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }
        private ProductSettingTabs _productSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs = ObservableHelper.CreateArgs<AddEditProductViewModel>(x => x.ProductSettingTab);

        #endregion
    }
}
