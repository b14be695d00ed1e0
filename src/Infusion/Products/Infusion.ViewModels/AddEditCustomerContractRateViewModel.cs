namespace Infusion.ViewModels
{
    #region

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq.Expressions;
    using System.Windows.Threading;

    using Cinch;

    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Customers;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Products;

    using MEFedMVVM.ViewModelLocator;


    #endregion

    /// <summary>
    ///     Add edit screen for customer contract rate
    /// </summary>
    [ExportViewModel("AddEditCustomerContractRateViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditCustomerContractRateViewModel : InfViewModelBase
    {
        #region Fields

        /// <summary>
        ///     The _current customer.
        /// </summary>
        private DOCustomer _currentCustomer;

        /// <summary>
        ///     The _current customer event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.CurrentCustomer);

        /// <summary>
        ///     The _current contract rate
        /// </summary>
        private DOCustomerContractRate _currentContractRate;

        /// <summary>
        ///     The _current contract rate event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentContractRateEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.CurrentContractRate);

        /// <summary>
        ///     The _current grid type.
        /// </summary>
        private LookupGridType _currentGridType;

        /// <summary>
        ///     The _current grid type event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentGridTypeEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.CurrentGridType);

        /// <summary>
        ///     The _current grid type display
        /// </summary>
        private string _currentGridTypeDisplay;

        /// <summary>
        ///     The _current grid type display event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentGridTypeDisplayEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.CurrentGridTypeDisplay);

        /// <summary>
        ///     The _contract rate types.
        /// </summary>
        private ObservableCollection<DOLookupInternal> _contractRateTypes;

        /// <summary>
        ///     The _contract rate types event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _contractRateTypesEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.ContractRateTypes);

        /// <summary>
        ///     The _current contract type.
        /// </summary>
        private ProductPricingLevelType _currentContractType;

        /// <summary>
        ///     The _current contract type event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentContractTypeEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.CurrentContractType);

        /// <summary>
        ///     The _selected entity.
        /// </summary>
        private object _selectedEntity;

        /// <summary>
        ///     The _selected entity event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedEntityEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.SelectedEntity);

        /// <summary>
        ///     The _selected code.
        /// </summary>
        private string _selectedCode;

        /// <summary>
        ///     The _selected code event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCodeEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.SelectedCode);

        /// <summary>
        ///     The _fixed rate.
        /// </summary>
        private double _fixedRate;

        /// <summary>
        ///     The _fixed rate event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _fixedRateEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.FixedRate);

        /// <summary>
        ///     The _percentage.
        /// </summary>
        private double _percentage;

        /// <summary>
        ///     The _percentage event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _percentageEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.Percentage);

        /// <summary>
        ///     The _is fixed rate enabled.
        /// </summary>
        private bool _isFixedRateEnabled;

        /// <summary>
        ///     The _is fixed rate enabled event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _isFixedRateEnabledEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.IsFixedRateEnabled);

        /// <summary>
        ///     The _is percentage enabled.
        /// </summary>
        private bool _isPercentageEnabled;

        /// <summary>
        ///     The _is percentage enabled event args
        /// </summary>
        public static readonly PropertyChangedEventArgs _isPercentageEnabledEventArgs =
            InfObservableHelper.CreateArgs<AddEditCustomerContractRateViewModel>(x => x.IsPercentageEnabled);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddEditCustomerContractRateViewModel"/> class.
        /// </summary>
        public AddEditCustomerContractRateViewModel()
        {
            // The can-execute lambdas read the properties each time they are queried, so the OK
            // state follows the current field values.
            this.CancelCommand = new SimpleCommand<object, object>(x => this.CanExecuteCancelCommand, x => this.ExecuteCancelCommand());

            this.OKCommand = new SimpleCommand<object, object>(x => this.CanExecuteOKCommand, x => this.ExecuteOKCommand());
        }

        #endregion

        #region Commands

        /// <summary>
        ///     Gets a value indicating whether can execute OK command.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                return CanExecuteOK();
            }
        }

        /// <summary>
        ///     Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        ///     Executes OK command.
        /// </summary>
        private void ExecuteOKCommand()
        {
            // The view model is copied into the data model before saving. The popup closes with
            // true only after the save returns, so on failure it stays open with the entered
            // values.
            try
            {
                // Convert view model to data model
                ConvertViewModelToDataModel();

                // Save contract rate
                CurrentClientHelper.ClientCustomers.SaveCustomerContractRate(this.CurrentContractRate);

                // Close popup
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The error is shown to the user and also logged under DatabaseUpdate.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DatabaseUpdate);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether can execute cancel command.
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        ///     Executes cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Closing with false tells the caller nothing was saved. Errors are handled the same
            // way as on save.
            try
            {
                // Close to return false
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DatabaseUpdate);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the current customer.
        /// </summary>
        public DOCustomer CurrentCustomer
        {
            get
            {
                return this._currentCustomer;
            }

            set
            {
                if (this._currentCustomer == value)
                {
                    return;
                }

                this._currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the current contract rate.
        /// </summary>
        /// <value>The current contract rate.</value>
        public DOCustomerContractRate CurrentContractRate
        {
            get
            {
                return this._currentContractRate;
            }

            set
            {
                if (this._currentContractRate == value)
                {
                    return;
                }

                this._currentContractRate = value;

                // A null rate is stored and notified without conversion, so the view fields keep
                // their previous values.
                if (this._currentContractRate != null)
                {
                    ConvertDataModelToViewModel();
                }

                NotifyPropertyChanged(_currentContractRateEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the type of the current grid.
        /// </summary>
        /// <value>The type of the current grid.</value>
        public LookupGridType CurrentGridType
        {
            get
            {
                return this._currentGridType;
            }
            set
            {
                if (this._currentGridType == value)
                {
                    return;
                }

                this._currentGridType = value;

                // This switches on the contract type, not the grid type. The CurrentContractType
                // setter stores its field before it sets CurrentGridType, so the reset checks
                // against the new contract type. If the grid type does not change, no reset
                // happens.
                switch (_currentContractType)
                {
                    case ProductPricingLevelType.Product:
                        ResetEntity(typeof(DOProduct));
                        break;
                    case ProductPricingLevelType.ProductType:
                        ResetEntity(typeof(DOProductType));
                        break;
                    case ProductPricingLevelType.ProductGroup:
                        ResetEntity(typeof(DOProductGroup));
                        break;
                    case ProductPricingLevelType.ProductSubGroup:
                        ResetEntity(typeof(DOProductSubGroup));
                        break;
                }

                NotifyPropertyChanged(_currentGridTypeEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the current grid type display.
        /// </summary>
        /// <value>The current grid type display.</value>
        public string CurrentGridTypeDisplay
        {
            get
            {
                return this._currentGridTypeDisplay;
            }

            set
            {
                if (this._currentGridTypeDisplay == value)
                {
                    return;
                }

                this._currentGridTypeDisplay = value;
                NotifyPropertyChanged(_currentGridTypeDisplayEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the contract rate types.
        /// </summary>
        public ObservableCollection<DOLookupInternal> ContractRateTypes
        {
            get
            {
                if (this._contractRateTypes == null)
                {
                    // Loaded from the cached lookup on first read. Assigning null makes the next
                    // read load it again.
                    this._contractRateTypes =
                        new ObservableCollection<DOLookupInternal>(
                            CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerContractRateTypeLookup));
                }

                return this._contractRateTypes;
            }

            set
            {
                if (this._contractRateTypes == value)
                {
                    return;
                }

                this._contractRateTypes = value;

                NotifyPropertyChanged(_contractRateTypesEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the type of the current contract.
        /// </summary>
        /// <value>The type of the current contract.</value>
        public ProductPricingLevelType CurrentContractType
        {
            get
            {
                return this._currentContractType;
            }
            set
            {
                if (this._currentContractType == value)
                {
                    return;
                }

                this._currentContractType = value;

                // None and GS1Lookup leave the grid type and its display text unchanged. The grid
                // change and any entity reset happen before this property's own notification.
                switch (_currentContractType)
                {
                    case ProductPricingLevelType.Product:
                        CurrentGridType = LookupGridType.ProductLookup;
                        CurrentGridTypeDisplay = "Product";
                        break;
                    case ProductPricingLevelType.ProductType:
                        CurrentGridType = LookupGridType.ProductTypeLookup;
                        CurrentGridTypeDisplay = "Product Type";
                        break;
                    case ProductPricingLevelType.ProductGroup:
                        CurrentGridType = LookupGridType.ProductGroupLookup;
                        CurrentGridTypeDisplay = "Product Group";
                        break;
                    case ProductPricingLevelType.ProductSubGroup:
                        CurrentGridType = LookupGridType.ProductSubGroupLookup;
                        CurrentGridTypeDisplay = "Product Sub Group";
                        break;
                }

                NotifyPropertyChanged(_currentContractTypeEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the selected entity.
        /// </summary>
        public object SelectedEntity
        {
            get
            {
                return this._selectedEntity;
            }
            set
            {
                if (this._selectedEntity == value)
                {
                    return;
                }

                this._selectedEntity = value;
                NotifyPropertyChanged(_selectedEntityEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the selected code.
        /// </summary>
        /// <value>The selected code.</value>
        public string SelectedCode
        {
            get
            {
                return this._selectedCode;
            }

            set
            {
                if (this._selectedCode == value)
                {
                    return;
                }

                this._selectedCode = value;

                // The duplicate check is deferred to ContextIdle so it runs after the current
                // input and bindings settle, not inside this setter. The callback reads
                // _selectedCode, SelectedEntity and CurrentContractType when it runs, not when it
                // is queued, so quick successive edits all check the latest values.
                // CurrentContractRate must be set by then.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(
                            () =>
                                {
                                    // Only unsaved rates (ID 0) with a non-blank code are checked.
                                    // Existing rates and cleared codes skip the lookup, so the
                                    // callback below that clears the code does not trigger a
                                    // second check.
                                    if (CurrentContractRate.CustomerContractRateID == 0
                                        && !string.IsNullOrWhiteSpace(_selectedCode))
                                    {
                                        DOCustomerContractRate customerContractRate =
                                            CurrentClientHelper.ClientCustomers.GetCustomerContractRate(GetEntityID(), CurrentContractType, CurrentContractRate.CustomerID);

                                        if (customerContractRate != null)
                                        {
                                            // The entity is cleared before the code so both fields
                                            // are empty together. Setting the code queues another
                                            // callback, which exits because the code is now blank.
                                            SelectedEntity = null;
                                            SelectedCode = string.Empty;
                                            _messageBoxService.ShowInformation(
                                                "There is already a contract rate for this customer and code.");
                                        }
                                    }
                                }),
                        DispatcherPriority.ContextIdle);

                NotifyPropertyChanged(_selectedCodeEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the fixed rate.
        /// </summary>
        /// <value>The fixed rate.</value>
        public double FixedRate
        {
            get
            {
                return this._fixedRate;
            }
            set
            {
                // There is no equality guard, so every assignment recomputes the enable flags and
                // raises a notification.
                this._fixedRate = value;

                if (this._fixedRate == 0)
                {
                    IsFixedRateEnabled = true;
                    IsPercentageEnabled = true;
                }
                else
                {
                    IsFixedRateEnabled = true;
                    IsPercentageEnabled = false;
                    // A non-zero fixed rate writes the percentage type straight onto the data
                    // model, so CurrentContractRate must not be null. The type stays Percent even
                    // after the fixed rate goes back to 0.
                    CurrentContractRate.PercentageType = CustomerContractRatePercentType.Percent;
                }

                NotifyPropertyChanged(_fixedRateEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets the percentage.
        /// </summary>
        /// <value>The percentage.</value>
        public double Percentage
        {
            get
            {
                return this._percentage;
            }
            set
            {
                this._percentage = value;

                // A non-zero percentage locks the fixed rate, and a zero percentage unlocks both
                // fields. At most one of the two rates is editable once either is non-zero.
                if (this._percentage == 0)
                {
                    IsFixedRateEnabled = true;
                    IsPercentageEnabled = true;
                }
                else
                {
                    IsFixedRateEnabled = false;
                    IsPercentageEnabled = true;
                }

                NotifyPropertyChanged(_percentageEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [is fixed rate enabled].
        /// </summary>
        /// <value><c>true</c> if [is fixed rate enabled]; otherwise, <c>false</c>.</value>
        public bool IsFixedRateEnabled
        {
            get
            {
                return this._isFixedRateEnabled;
            }
            set
            {
                if (this._isFixedRateEnabled == value)
                {
                    return;
                }

                this._isFixedRateEnabled = value;
                NotifyPropertyChanged(_isFixedRateEnabledEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [is percentage enabled].
        /// </summary>
        /// <value><c>true</c> if [is percentage enabled]; otherwise, <c>false</c>.</value>
        public virtual bool IsPercentageEnabled
        {
            get
            {
                return this._isPercentageEnabled;
            }
            set
            {
                if (this._isPercentageEnabled == value)
                {
                    return;
                }

                this._isPercentageEnabled = value;
                NotifyPropertyChanged(_isPercentageEnabledEventArgs);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Converts the data model to view model.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            // Setting the contract type first changes the grid type, and ResetEntity drops an
            // entity of another class. The entity for the new type is assigned afterwards so that
            // reset cannot clear it.
            CurrentContractType = CurrentContractRate.ContractRateEntityType;

            switch (CurrentContractType)
            {
                case ProductPricingLevelType.Product:
                    SelectedEntity = CurrentContractRate.ProductObject;
                    break;
                case ProductPricingLevelType.ProductType:
                    SelectedEntity = CurrentContractRate.ProductTypeObject;
                    break;
                case ProductPricingLevelType.ProductGroup:
                    SelectedEntity = CurrentContractRate.ProductGroupObject;
                    break;
                case ProductPricingLevelType.ProductSubGroup:
                    SelectedEntity = CurrentContractRate.ProductSubGroupObject;
                    break;
            }

            // For a rate that is already saved, this assignment queues a duplicate check that ends
            // immediately because the ID is not 0.
            SelectedCode = CurrentContractRate.Code;
            // FixedRate is assigned before Percentage, so the enable flags end up as the
            // Percentage setter leaves them.
            FixedRate = Convert.ToDouble(CurrentContractRate.FixedRate);
            // The data model keeps the percentage scaled by 100 and the view model keeps a
            // fraction, e.g. 12.5 becomes 0.125. ConvertViewModelToDataModel multiplies it back.
            Percentage = Convert.ToDouble(CurrentContractRate.PercentageRate) / 100;
        }

        /// <summary>
        ///     Converts the view model to data model.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            // EntityID is taken from SelectedEntity, so the entity's class must match
            // CurrentContractType when OK runs.
            CurrentContractRate.ContractRateEntityType = CurrentContractType;
            CurrentContractRate.EntityID = GetEntityID();
            CurrentContractRate.FixedRate = Convert.ToDecimal(FixedRate);
            // This reverses the division on load, e.g. 0.125 is saved as 12.5. PercentageType is
            // not written here because the FixedRate setter writes it straight to the data model.
            CurrentContractRate.PercentageRate = Convert.ToDecimal(Percentage) * 100;
        }

        /// <summary>
        ///     Gets the entity ID.
        /// </summary>
        /// <returns>System.Int32.</returns>
        private int GetEntityID()
        {
            // SelectedEntity must be of the class that matches CurrentContractType. None,
            // GS1Lookup and any other type give 0.
            int entityID = 0;

            switch (CurrentContractType)
            {
                case ProductPricingLevelType.Product: 
                    entityID   = (SelectedEntity as DOProduct).ProductID;
                    break;
                case ProductPricingLevelType.ProductType:
                    entityID = (SelectedEntity as DOProductType).ProductTypeID;
                    break;
                case ProductPricingLevelType.ProductGroup:
                    entityID = (SelectedEntity as DOProductGroup).ProductGroupID;
                    break;
                case ProductPricingLevelType.ProductSubGroup:
                    entityID = (SelectedEntity as DOProductSubGroup).ProductSubGroupID;
                    break;
                default:
                    break;
            }

            return entityID;
        }

        /// <summary>
        /// Determines whether this instance [can execute ok].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute ok]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteOK()
        {
            // OK starts enabled and is turned off by each failing rule below. The rate rules are
            // checked after the entity rules and can override them.
            bool canExecute = true;

            if (this.SelectedEntity == null)
            {
                canExecute = false;
            }
            else
            {
                switch (CurrentContractType)
                {
                    // For None and GS1Lookup, any non-null entity is accepted.
                    case ProductPricingLevelType.None:
                    case ProductPricingLevelType.GS1Lookup:
                        break;
                    case ProductPricingLevelType.Product:
                        // The check is exact-type equality, so a subclass of the expected class
                        // does not qualify.
                        canExecute = SelectedEntity.GetType() == typeof(DOProduct);
                        break;
                    case ProductPricingLevelType.ProductType:
                        canExecute = SelectedEntity.GetType() == typeof(DOProductType);
                        break;
                    case ProductPricingLevelType.ProductGroup:
                        canExecute = SelectedEntity.GetType() == typeof(DOProductGroup);
                        break;
                    case ProductPricingLevelType.ProductSubGroup:
                        canExecute = SelectedEntity.GetType() == typeof(DOProductSubGroup);
                        break;
                }
            }

            // OK is off when both rates are 0. It is also off when the percentage type is Percent
            // and the percentage is non-zero.
            if (CurrentContractRate != null)
            {
                if ((FixedRate == 0 && Percentage == 0) ||
                    (CurrentContractRate.PercentageType == CustomerContractRatePercentType.Percent
                     && Percentage != 0))
                {
                    canExecute = false;
                }
            }

            return canExecute;
        }

        /// <summary>
        ///     Resets the entity.
        /// </summary>
        /// <param name="type">The type.</param>
        private void ResetEntity(Type type)
        {
            // A null entity is left alone. An entity of the expected class keeps its code, and any
            // other class clears both the entity and the code.
            if (this.SelectedEntity != null && this.SelectedEntity.GetType() != type)
            {
                this.SelectedEntity = null;
                this.SelectedCode = string.Empty;
            }
        }

        #endregion
    }
}
