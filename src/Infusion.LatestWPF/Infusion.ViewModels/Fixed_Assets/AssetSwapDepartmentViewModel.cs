namespace Infusion.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;

    using Cinch;

    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.FixedAsset;

    using MEFedMVVM.ViewModelLocator;


    /// <summary>
    /// This view model moves a selection of fixed assets from one department to another
    /// </summary>
    public class AssetSwapDepartmentViewModel : InfViewModelBase
    {
        /// <summary>
        /// Filled lazily on first read of AssetDepartments; null means not yet loaded.
        /// </summary>
        private ObservableCollection<DOLookupExternal> _assetDepartments;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="AssetDepartments" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetDepartmentsEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AssetDepartments);

        /// <summary>
        /// Filled lazily on first read of AssetTypes, which also sets the type selection.
        /// </summary>
        private ObservableCollection<DOFixedAssetType> _assetTypes;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="AssetTypes" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetTypesEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AssetTypes);

        /// <summary>
        /// Filled lazily on first read of AssetLocations, which also sets the location selection.
        /// </summary>
        private ObservableCollection<DOFixedAssetLocation> _assetLocations;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="AssetLocations" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetLocationsEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AssetLocations);

        /// <summary>
        /// The _AssetCodeFrom
        /// </summary>
        private string _assetCodeFrom = string.Empty;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> 
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetCodeFromEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AssetCodeFrom);

        /// <summary>
        /// The _AssetCodeTo.
        /// </summary>
        private string _assetCodeTo = "ZZZZZZZZZZZZZZZ";

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> 
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetCodeToEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AssetCodeTo);

        /// <summary>
        /// Filter for GetFixedAssets and SwapDepartments; zero until a department is chosen.
        /// </summary>
        private int _selectedSourceDepartmentID;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="SelectedSourceDepartmentID" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedSourceDepartmentIDEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.SelectedSourceDepartmentID);

        /// <summary>
        /// Zero keeps the Process command disabled.
        /// </summary>
        private int _selectedDestinationDepartmentID;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="SelectedDestinationDepartmentID" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedDestinationDepartmentIDEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.SelectedDestinationDepartmentID);

        /// <summary>
        /// Initialised to the "All Types" entry's ID when AssetTypes is first read.
        /// </summary>
        private int _selectedAssetTypeID;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="SelectedAssetTypeID" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedAssetTypeIDEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.SelectedAssetTypeID);

        /// <summary>
        /// Initialised to the "All Locations" entry's ID when AssetLocations is first read.
        /// </summary>
        private int _selectedAssetLocationID;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="SelectedAssetLocationID" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedAssetLocationIDEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.SelectedAssetLocationID);

        /// <summary>
        /// Stays null until the first preview or process; it is replaced, never edited in place.
        /// </summary>
        private ObservableCollection<DOFixedAsset> _assets;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="Assets" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetsEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.Assets);

        /// <summary>
        /// Stays false except while the setter is loading Assets.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="IsBusy" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _isBusyEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.IsBusy);

        private string _accountingDescription;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="AccountingDescription" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _accountingDescriptionEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.AccountingDescription);

        private string _taxDescription;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="TaxDescription" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxDescriptionEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.TaxDescription);

        /// <summary>
        /// Copied once in the constructor from the first non-system depreciation.
        /// </summary>
        private bool _taxDepnActive;

        /// <summary>
        /// The <see cref="PropertyChangedEventArgs" /> for the <see cref="TaxDepnActive" /> property
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxDepnActiveEventArgs =
            ObservableHelper.CreateArgs<AssetSwapDepartmentViewModel>(x => x.TaxDepnActive);

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetSwapDepartmentViewModel" /> class
        /// </summary>
        public AssetSwapDepartmentViewModel()
        {
            // Both commands ignore their parameter; only the CanExecute properties gate them.
            this.ProcessCommand = new SimpleCommand<object, object>(x => this.CanExecuteProcessCommand, x => this.ExecuteProcessCommand());

            this.PreviewCommand = new SimpleCommand<object, object>(x => this.CanExecutePreviewCommand, x => this.ExecutePreviewCommand());

            // Requires at least one depreciation with IsSystem set and one without. If either is
            // absent, FirstOrDefault returns null and reading Description throws, so the view
            // model cannot be built.
            var depreciations = CurrentClientHelper.ClientFixedAsset.GetDepreciations();

            // With a system depreciation described as "Company", this reads "Company Book Value".
            this.AccountingDescription = string.Format("{0} Book Value", depreciations.FirstOrDefault(x => x.IsSystem).Description);

            var taxDepn = depreciations.FirstOrDefault(x => x.IsSystem == false);

            this.TaxDescription = string.Format("{0} Book Value", taxDepn.Description);

            // Only the first non-system depreciation is used, both for the tax label and for this
            // flag.
            this.TaxDepnActive = taxDepn.IsActive;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute the preview command
        /// </summary>
        /// <value><c>true</c> if this instance can execute the preview command; otherwise, <c>false</c></value>
        private bool CanExecutePreviewCommand
        {
            get
            {
                // Preview is always enabled, even with no department chosen, and then loads with
                // whatever the filter fields hold.
                return true;
            }
        }

        /// <summary>
        /// Gets the Preview command
        /// </summary>
        public SimpleCommand<object, object> PreviewCommand { get; private set; }

        /// <summary>
        /// Executes the preview command
        /// </summary>
        private void ExecutePreviewCommand()
        {
            try
            {
                // The preview is produced entirely by the IsBusy setter. The catch below handles
                // failures from GetFixedAssets.
                this.IsBusy = true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // Only the message is shown; the full exception goes to the audit log below.
                _messageBoxService.ShowError(ex.Message);

                // Log the exception
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataAccess);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute the process command
        /// </summary>
        /// <value><c>true</c> if this instance can execute the process command; otherwise, <c>false</c></value>
        private bool CanExecuteProcessCommand
        {
            get
            {
                // Zero is the int default and means no destination has been chosen, so Process
                // stays disabled until one is picked. The source department is not checked, so
                // zero is passed through as is.
                return this.SelectedDestinationDepartmentID != 0;
            }
        }

        /// <summary>
        /// Gets the Process Command
        /// </summary>
        public SimpleCommand<object, object> ProcessCommand { get; private set; }

        /// <summary>
        /// Executes the process command
        /// </summary>
        private void ExecuteProcessCommand()
        {
            try
            {

                // Any answer other than Yes leaves everything unchanged.
                if (_messageBoxService.ShowYesNo(
                    "Are you sure?",
                    CustomDialogIcons.Question) != CustomDialogResults.Yes)
                {
                    return;
                }

                // The swap is sent the current filter values, not the Assets collection. If a
                // filter was changed after the last preview, the swap acts on the new selection
                // rather than on the rows shown.
                CurrentClientHelper.ClientFixedAsset.SwapDepartments(
                        this.SelectedSourceDepartmentID,
                        this.AssetCodeFrom,
                        this.AssetCodeTo,
                        this.SelectedAssetTypeID,
                        this.SelectedAssetLocationID,
                        this.SelectedDestinationDepartmentID);

                // Refreshes the list with the same filters once the swap has returned. If
                // SwapDepartments throws, neither the refresh nor the success message happens.
                this.IsBusy = true;

                _messageBoxService.ShowInformation("The Fixed Asset departments have been swapped successfully.");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // A failed swap leaves the current list as it was, with no refresh.
                _messageBoxService.ShowError(ex.Message);

                // Log the exception
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataAccess);
            }
        }

        /// <summary>
        /// Gets or sets the cost centres
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> AssetDepartments
        {
            get
            {
                if (this._assetDepartments == null)
                {
                    // Departments come from the cached cost-centre lookup and get no "all" entry,
                    // so SelectedSourceDepartmentID keeps its field default until one is chosen.
                    this._assetDepartments = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ltCostCentre, false));
                }

                return this._assetDepartments;
            }

            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Assigning a different collection with the same items still notifies.
                if (Equals(this._assetDepartments, value))
                {
                    return;
                }

                this._assetDepartments = value;
                this.NotifyPropertyChanged(_assetDepartmentsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Asset Types
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOFixedAssetType> AssetTypes
        {
            get
            {
                if (this._assetTypes == null)
                {
                    this._assetTypes = new ObservableCollection<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypes(false));
                    // The placeholder is created without setting FixedAssetTypeID, so it carries
                    // the default ID. Selecting it makes the default type filter the "All Types"
                    // entry. Lists assigned through the setter get no placeholder and do not
                    // change the selection.
                    this._assetTypes.Insert(0, new DOFixedAssetType { Description = "** All Types **" });
                    // This runs only on the first read, so SelectedAssetTypeID keeps its field
                    // default until the view binds AssetTypes. It also raises a change
                    // notification from inside a getter.
                    this.SelectedAssetTypeID = this._assetTypes.First().FixedAssetTypeID;
                }

                return this._assetTypes;
            }

            set
            {
                if (Equals(this._assetTypes, value))
                {
                    return;
                }

                this._assetTypes = value;
                this.NotifyPropertyChanged(_assetTypesEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Asset Locations
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOFixedAssetLocation> AssetLocations
        {
            get
            {
                if (this._assetLocations == null)
                {
                    this._assetLocations = new ObservableCollection<DOFixedAssetLocation>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocations(false));
                    // Like AssetTypes, the "All Locations" entry keeps the default
                    // FixedAssetLocationID and becomes the initial location filter on first read.
                    this._assetLocations.Insert(
                        0, new DOFixedAssetLocation { Description = "** All Locations **" });
                    this.SelectedAssetLocationID = this._assetLocations.First().FixedAssetLocationID;
                }

                return this._assetLocations;
            }

            set
            {
                if (Equals(this._assetLocations, value))
                {
                    return;
                }

                this._assetLocations = value;
                this.NotifyPropertyChanged(_assetLocationsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the AssetCodeFrom
        /// </summary>
        [DataMember]
        public virtual string AssetCodeFrom
        {
            get
            {
                return _assetCodeFrom;
            }

            set
            {
                // String equality is by value, so retyping the same code raises no notification.
                if (_assetCodeFrom == value)
                {
                    return;
                }

                _assetCodeFrom = value;
                this.NotifyPropertyChanged(_assetCodeFromEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the AssetCodeTo
        /// </summary>
        [DataMember]
        public virtual string AssetCodeTo
        {
            get
            {
                return _assetCodeTo;
            }

            set
            {
                if (_assetCodeTo == value)
                {
                    return;
                }

                _assetCodeTo = value;
                this.NotifyPropertyChanged(_assetCodeToEventArgs);
            }
        }


        /// <summary>
        /// Gets or sets the SelectedSourceDepartmentID
        /// </summary>
        [DataMember]
        public virtual int SelectedSourceDepartmentID
        {
            get
            {
                return _selectedSourceDepartmentID;
            }

            set
            {
                if (_selectedSourceDepartmentID == value)
                {
                    return;
                }

                _selectedSourceDepartmentID = value;
                this.NotifyPropertyChanged(_selectedSourceDepartmentIDEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedDestinationDepartmentID
        /// </summary>
        [DataMember]
        public virtual int SelectedDestinationDepartmentID
        {
            get
            {
                return _selectedDestinationDepartmentID;
            }

            set
            {
                if (_selectedDestinationDepartmentID == value)
                {
                    return;
                }

                _selectedDestinationDepartmentID = value;
                this.NotifyPropertyChanged(_selectedDestinationDepartmentIDEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedAssetTypeID
        /// </summary>
        [DataMember]
        public virtual int SelectedAssetTypeID
        {
            get
            {
                return _selectedAssetTypeID;
            }

            set
            {
                if (_selectedAssetTypeID == value)
                {
                    return;
                }

                _selectedAssetTypeID = value;
                this.NotifyPropertyChanged(_selectedAssetTypeIDEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedAssetLocationID
        /// </summary>
        [DataMember]
        public virtual int SelectedAssetLocationID
        {
            get
            {
                return _selectedAssetLocationID;
            }

            set
            {
                if (_selectedAssetLocationID == value)
                {
                    return;
                }

                _selectedAssetLocationID = value;
                this.NotifyPropertyChanged(_selectedAssetLocationIDEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Assets
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOFixedAsset> Assets
        {
            get
            {
                return _assets;
            }

            set
            {
                // Reference comparison: a new collection built by every load always replaces the
                // old one and notifies, even if the rows are the same.
                if (_assets == value)
                {
                    return;
                }

                _assets = value;
                this.NotifyPropertyChanged(_assetsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the viewmodel is busy or not
        /// </summary>
        [DataMember]
        public virtual bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            // Setting this to true is what loads Assets from the current filters; the finally
            // block sets it back to false, so it never stays true after the setter returns. The
            // nested false assignment raises its own notification before the one below, so
            // listeners get two IsBusy changes that both read false. A load failure still resets
            // the flag and then propagates to the caller.
            set
            {
                if (this._isBusy == value)
                {
                    return;
                }

                this._isBusy = value;

                // Only the false-to-true change loads; because the flag is always reset, each true
                // assignment reloads the list.
                if (this._isBusy)
                {
                    try
                    {
                        this.Assets =
                            new ObservableCollection<DOFixedAsset>(
                                CurrentClientHelper.ClientFixedAsset.GetFixedAssets(
                                    this.SelectedSourceDepartmentID, this.AssetCodeFrom,
                                    this.AssetCodeTo, this.SelectedAssetTypeID,
                                    this.SelectedAssetLocationID));
                    }
                    finally
                    {
                        this.IsBusy = false;
                    }
                }

                this.NotifyPropertyChanged(_isBusyEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the AccountingDescription
        /// </summary>
        [DataMember]
        public virtual string AccountingDescription
        {
            get
            {
                return _accountingDescription;
            }

            set
            {
                if (_accountingDescription == value)
                {
                    return;
                }

                _accountingDescription = value;
                this.NotifyPropertyChanged(_accountingDescriptionEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the TaxDescription
        /// </summary>
        [DataMember]
        public virtual string TaxDescription
        {
            get
            {
                return _taxDescription;
            }

            set
            {
                if (_taxDescription == value)
                {
                    return;
                }

                _taxDescription = value;
                this.NotifyPropertyChanged(_taxDescriptionEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [TaxDepnActive]
        /// </summary>
        [DataMember]
        public virtual bool TaxDepnActive
        {
            get
            {
                return _taxDepnActive;
            }

            set
            {
                if (_taxDepnActive == value)
                {
                    return;
                }

                _taxDepnActive = value;
                this.NotifyPropertyChanged(_taxDepnActiveEventArgs);
            }
        }
    }

    
}
