/*
 * Drives the add, edit and enquire screen for one fixed asset. Each editable field is a
 * DataWrapper that carries its own validation rules. ConvertDataModelToViewModel copies a loaded
 * DOFixedAsset into the wrappers and child view models, and ConvertViewModelToDataModel copies
 * them back just before ValidateForm and the server save. The purchase value, GST-inclusive value,
 * GST exemption and purchase date are linked by change handlers that are detached around each
 * recalculation so one edit cannot loop back into another; these handlers broadcast Mediator
 * messages that lead to a book value recalculation. Editing is guarded by a server lock on the
 * asset code, taken on entering Edit or when moving between search results, and released after a
 * validated save or on disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using Cinch;

using Infusion.BusinessUtilities.Events;
using DataObjectEventArgs = Infusion.BusinessUtilities.Events.DataObjectEventArgs;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels.Helpers;

using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// MEF's NonShared creation policy gives every import a separate instance, with its own
    /// wrappers, child view models and view mode.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AddEditFixedAssetViewModel", true)]
    public class AddEditFixedAssetViewModel : InfEditableValidatingViewModelBase, IViewStatusAwareInjectionAware
    {
        #region Fields

        /// <summary>
        /// Every DataWrapper property of this class, collected once in the constructor.
        /// DataWrapperHelper uses it to set editability for each view mode, and IsValid and
        /// ValidateForm use it to check and list broken rules.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// Default collection view over the current asset's AssetDepreciations, filtered to the
        /// active ones. Its current item decides which depreciation's book value is shown and which
        /// depreciation the transactions view follows.
        /// </summary>
        private ICollectionView _assetDepreciationCollectionView;

        /// <summary>
        /// Deep copy taken each time CurrentAsset is assigned. ValidateForm compares depreciation
        /// rate and type against it to detect changes that need the recalculation question.
        /// </summary>
        private DOFixedAsset _originalAsset;
        private DOFixedAsset _currentAsset;
        /// <summary>
        /// Book value shown for the selected depreciation. For confirmed assets it is fetched from
        /// the server; for unconfirmed ones it is computed locally.
        /// </summary>
        private DOFixedAssetBookValue _currentBookValue;
        private DOFixedAssetType _currentAssetType;
        /// <summary>
        /// Asset types offered for selection, without the entry whose ID is 0. The list is rebuilt
        /// after the setup screen reports a change to the types.
        /// </summary>
        private ObservableCollection<DOFixedAssetType> _assetTypes;
        private ObservableCollectionWrapper<DOFixedAssetLocation> _assetLocations;
        private ObservableCollectionWrapper<DOFixedAssetGroup> _assetGroups;
        private DataWrapper<string> _groupName;
        private DataWrapper<string> _assetCode;
        private DataWrapper<string> _description;
        private DataWrapper<DateTime> _purchaseDate;
        private DataWrapper<DateTime> _soldDate;
        private DataWrapper<int> _assetTypeID;
        private DataWrapper<int> _assetLocationID;
        private DataWrapper<string> _serialNumber;
        private DataWrapper<string> _barcode;
        private DataWrapper<double> _quantity;
        private AddRangeObservableCollection<DOLookupExternal> _departments;
        private DataWrapper<int> _department;
        private DataWrapper<double> _purchaseValIncGST;
        private DataWrapper<double> _purchaseValue;
        private DataWrapper<bool> _gstExempt;
        private ObservableCollectionWrapper<DOStaffResult> _staffMembers;
        private ObservableCollectionWrapper<DOLookupExternal> _financeCompanies;
        private DataWrapper<string> _financeCompanyName;
        private DataWrapper<double> _financeDeposit;
        private DataWrapper<DateTime> _finLastPaymentDate;
        /// <summary>
        /// These three lookup lists are fetched once, on first read, and kept for the life of the
        /// view model, because their properties have no setter.
        /// </summary>
        private List<DOLookupExternal> _paymentTypes;
        private List<DOLookupInternal> _paymentFrequencies;
        private List<DOLookupInternal> _frequencyTypes;
        private ObservableCollectionWrapper<DOLookupExternal> _insuranceCompanies;
        private DataWrapper<string> _insuranceCompanyName;
        private DataWrapper<string> _insPolicyNum;
        private ObservableCollectionWrapper<DOLookupExternal> _insuranceTypes;
        private DataWrapper<string> _insuranceTypeName;
        private ImagesViewModel _imagesVm;
        private DocumentsViewModel _documentsVM;
        private NoteViewModel _notesViewModel;
        private bool _showRecentNotes;
        private ObservableCollectionWrapper<DONoteValue> _recentNotes;
        private AssetTransactionViewModel _transactionsVM;
        private EntityCustomFieldViewModel _customFieldVM;
        private bool _canEditAsset;
        private DataWrapper<DateTime> _serviceLast;
        private DataWrapper<DateTime> _serviceNext;
        private DataWrapper<int> _serviceFrequency;
        private ObservableCollectionWrapper<DOLookupExternal> _warrantyTypes;
        private DataWrapper<string> _warrantyTypeName;
        private DataWrapper<DateTime> _warrantyExpiry;
        /// <summary>
        /// Tab index used in Add and Edit mode; Enquire mode takes the user's saved preference
        /// instead.
        /// </summary>
        private int _defaultSelectedTabIndex;
        /// <summary>
        /// Backing field for RecalculateDepn, which is passed to the server save. It is reset to
        /// false on every load.
        /// </summary>
        private bool _recalcateDepn;
        /// <summary>
        /// Starts in Enquire, so Save is disabled and the Edit command is the way into editing.
        /// </summary>
        private ViewMode _currentViewMode = ViewMode.Enquire;

        #region Rules

        #region Asset

        /// <summary>
        /// Rules that read only the wrapper passed to them are built once in the static
        /// constructor. Rules that read other wrappers, CurrentAsset or a server check are built in
        /// the instance constructor, because their lambdas use this instance.
        /// </summary>
        private static SimpleRule _groupNameEmptyRule;
        private static SimpleRule _assetCodeUniqueRule;
        private static SimpleRule _assetCodeEmptyRule;
        private static SimpleRule _quantityZeroRule;
        private static SimpleRule _purchaseDateRule;
        private static SimpleRule _purchaseDateEmptyRule;
        private static SimpleRule _assetTypeIDEmptyRule;
        private static SimpleRule _assetLocationIDEmptyRule;

        #endregion Asset

        //Service, Warranty and Insurance

        private static SimpleRule _nextServiceDatePurchaseDateRule;
        /// <summary>
        /// The three service date rules take effect only for an asset with HasServiceTracking set;
        /// otherwise they always pass.
        /// </summary>
        private static SimpleRule _nextServiceDateLastServiceRule;
        private static SimpleRule _lastServicePurchaseDateRule;

        //Finance Information Page
        private static SimpleRule _financeDepositValidRule;

        private static SimpleRule _financeLastPaymentDateRule;

        //General Information Page
        private static RegexRule _barcodeValidRule;

        #endregion Rules

        #endregion Fields

        /// <summary>
        /// Builds the rules that depend only on the wrapper handed to them. In every SimpleRule in
        /// this class the predicate returns true when the rule is broken, so each lambda tests for
        /// the bad case: empty text, a zero ID or a non-positive quantity.
        /// </summary>
        static AddEditFixedAssetViewModel()
        {
            // The pattern is anchored at both ends and bounded by {1,43}. The whole barcode must
            // therefore be 1 to 43 characters taken from the bracketed set; a 44-character barcode
            // fails however valid its characters are.
            _barcodeValidRule = new RegexRule("DataValue", "The entered barcode contains invalid characters or is too long (Code39 specification).", @"^[0-9A-Z''-'\s-.$/+%]{1,43}$");

            #region Value Validation Rules

            // IsNullOrWhiteSpace treats a group name made only of spaces as empty. The asset code
            // rule below only catches null or zero-length text.
            _groupNameEmptyRule = new SimpleRule("DataValue", "Asset Group cannot be empty.", domainObject =>
            {
                var list = (DataWrapper<string>)domainObject;
                return string.IsNullOrWhiteSpace(list.DataValue);
            });

            // Uses IsNullOrEmpty, so an asset code of only spaces passes here and goes on to the
            // uniqueness check.
            _assetCodeEmptyRule = new SimpleRule("DataValue", "Asset Code cannot be empty.", domainObject =>
            {
                var list = (DataWrapper<string>)domainObject;
                return string.IsNullOrEmpty(list.DataValue);
            });

            // Quantity is held as a double. Zero or any negative value breaks the rule, while a
            // fraction such as 0.4 passes and is only rounded when it is copied to the model.
            _quantityZeroRule = new SimpleRule("DataValue", "Quantity must be greater than zero.", domainObject =>
            {
                var list = (DataWrapper<double>)domainObject;
                return list.DataValue <= 0;
            });

            // An ID of 0 is treated as nothing selected, both here and in the location rule below.
            _assetTypeIDEmptyRule = new SimpleRule("DataValue", "Please select an Asset Type.", domainObject =>
            {
                var list = (DataWrapper<int>)domainObject;
                return list.DataValue == 0;
            });

            _assetLocationIDEmptyRule = new SimpleRule("DataValue", "Please select an Asset Location.", domainObject =>
            {
                var list = (DataWrapper<int>)domainObject;
                return list.DataValue == 0;
            });

            #endregion Value Validation Rules
        }

        /// <summary>
        /// Every DataWrapper is created first, because the wrapper list, the commands and the rule
        /// attachments further down all read them. Each wrapper gets this view model and its own
        /// static change args, so it can raise notifications on the matching property of the
        /// parent.
        /// </summary>
        public AddEditFixedAssetViewModel()
        {
            GroupName = new DataWrapper<string>(this, _groupNameChangeArgs);
            AssetCode = new DataWrapper<string>(this, _assetCodeChangeArgs);
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);
            PurchaseDate = new DataWrapper<DateTime>(this, _purchaseDateChangeArgs);
            SoldDate = new DataWrapper<DateTime>(this, _soldDateChangeArgs);
            AssetTypeID = new DataWrapper<int>(this, _assetTypeIDChangeArgs);
            AssetLocationID = new DataWrapper<int>(this, _assetLocationIDChangeArgs);
            SerialNumber = new DataWrapper<string>(this, _serialNumberChangeArgs);
            Barcode = new DataWrapper<string>(this, _barcodeChangeArgs);
            Quantity = new DataWrapper<double>(this, _quantityChangeArgs);
            PurchaseValue = new DataWrapper<double>(this, _purchaseValueChangeArgs);
            PurchaseValueIncludingGST = new DataWrapper<double>(this, _purchaseValIncGSTChangeArgs);
            GSTExempt = new DataWrapper<bool>(this, _gstExemptChangeArgs);
            FinanceCompanyName = new DataWrapper<string>(this, _financeCompanyNameChangeArgs);
            FinanceDeposit = new DataWrapper<double>(this, _financeDepositChangeArgs);
            FinLastPaymentDate = new DataWrapper<DateTime>(this, _finLastPaymentDateChangeArgs);
            InsuranceCompanyName = new DataWrapper<string>(this, _insuranceCompanyNameChangeArgs);
            InsPolicyNum = new DataWrapper<string>(this, _insPolicyNumChangeArgs);
            InsuranceTypeName = new DataWrapper<string>(this, _insuranceTypeNameChangeArgs);
            ServiceLast = new DataWrapper<DateTime>(this, _serviceLastChangeArgs);
            ServiceNext = new DataWrapper<DateTime>(this, _serviceNextChangeArgs);
            ServiceFrequency = new DataWrapper<int>(this, _serviceFrequencyChangeArgs);
            WarrantyExpiry = new DataWrapper<DateTime>(this, _warrantyExpiryChangeArgs);
            WarrantyTypeName = new DataWrapper<string>(this, _warrantyTypeNameChangeArgs);
            Department = new DataWrapper<int>(this, _departmentChangeArgs);

            // Must come after every wrapper assignment above. A wrapper created later would be
            // left out of mode switches, IsValid and the broken-rule messages in ValidateForm.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditFixedAssetViewModel>(this);

            // Only Save and SetAsDefaultEnquiry use the command parameter; the other commands wrap
            // parameterless methods and ignore it.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, ExecuteSaveCommand);
            ValueSelectedCommand = new SimpleCommand<object, object>(x => CanExecuteValueSelectedCommand, x => ExecuteValueSelectedCommand());
            EditViewCommand = new SimpleCommand<object, object>(x => CanExecuteEditViewCommand, x => ExecuteEditViewCommand());
            OpenChangeAuditCommand = new SimpleCommand<object, object>(x => CanExecuteOpenChangeAuditCommand, x => ExecuteOpenChangeAuditCommand());
            FixedAssetSetupTypeCommand = new SimpleCommand<object, object>(x => CanExecuteFixedAssetSetupTypeCommand, x => ExecuteFixedAssetSetupTypeCommand());
            FixedAssetSetupLocationCommand = new SimpleCommand<object, object>(x => CanExecuteFixedAssetSetupLocationCommand, x => ExecuteFixedAssetSetupLocationCommand());
            FixedAssetSetupDepartmentCommand = new SimpleCommand<object, object>(x => CanExecuteFixedAssetSetupDepartmentCommand, x => ExecuteFixedAssetSetupDepartmentCommand());
            SetAsDefaultEnquiryCommand = new SimpleCommand<object, object>(x => CanExecuteSetAsDefaultEnquiryCommand, ExecuteSetAsDefaultEnquiryCommand);
            NextEntityCommand = new SimpleCommand<object, object>(x => CanExecuteNextEntityCommand, x => ExecuteNextEntityCommand());
            LastEntityCommand = new SimpleCommand<object, object>(x => CanExecuteLastEntityCommand, x => ExecuteLastEntityCommand());
            FirstEntityCommand = new SimpleCommand<object, object>(x => CanExecuteFirstEntityCommand, x => ExecuteFirstEntityCommand());
            PreviousEntityCommand = new SimpleCommand<object, object>(x => CanExecutePreviousEntityCommand, x => ExecutePreviousEntityCommand());

            #region Asset validation rules

            // Broken only for an editable, non-empty code that the server reports as already used.
            // Empty codes are left to the empty rule, so only one message appears. Non-editable
            // codes are never checked, which covers Edit mode and automatic codes in Add mode.
            _assetCodeUniqueRule = new SimpleRule("DataValue", "Asset Code must be unique.", domainObject =>
            {
                var assetCode = (DataWrapper<string>)domainObject;
                return assetCode.IsEditable
                       && !_assetCodeEmptyRule.ValidateRule(assetCode)
                       && !CurrentClientHelper.ClientFixedAsset.IsAssetCodeUnique(assetCode.DataValue);
            });

            // With System_FinancialYear called F, a purchase date from F plus one year onward
            // breaks the rule and any earlier date passes. Non-editable dates and the empty case
            // flagged by the empty rule are skipped, so the two purchase date messages never
            // appear together.
            _purchaseDateRule = new SimpleRule("DataValue", "Purchase Date must be within or less than the current Financial Year.", domainObject =>
            {
                var purchaseDate = (DataWrapper<DateTime>)domainObject;
                return purchaseDate.IsEditable
                       && !_purchaseDateEmptyRule.ValidateRule(purchaseDate)
                       && purchaseDate.DataValue >= CurrentApplicationSettingContext.System_FinancialYear.AddYears(1);
            });

            // Compares against the ex-GST purchase value wrapper. With a purchase value of 1000, a
            // deposit of 1000 passes and 1000.01 is rejected.
            _financeDepositValidRule = new SimpleRule("DataValue", "Deposit must not be greater than purchase value.", domainObject =>
            {
                var finDeposit = (DataWrapper<double>)domainObject;
                return (finDeposit.IsEditable) && (finDeposit.DataValue > _purchaseValue.DataValue);
            });

            // An unset last payment date, held as GlobalConstants.MinimumDate, is allowed. A set
            // one must not be earlier than CurrentAsset.FirstPaymentDate, which is read each time
            // the rule runs, so the rule needs a loaded asset.
            _financeLastPaymentDateRule = new SimpleRule("DataValue", "Last Payment cannot be before first payment.", domainObject =>
            {
                var finDeposit = (DataWrapper<DateTime>)domainObject;
                return (finDeposit.IsEditable)
                       && (finDeposit.DataValue != GlobalConstants.MinimumDate)
                       && finDeposit.DataValue < CurrentAsset.FirstPaymentDate;
            });

            // Only a new asset (AssetID 0) must have a purchase date. For a loaded asset, and when
            // no asset is loaded at all, the rule never breaks.
            _purchaseDateEmptyRule = new SimpleRule("DataValue", "Purchase Date cannot be empty.", domainObject =>
            {
                var purchaseDate = false;

                if (CurrentAsset != null)
                {
                    if (CurrentAsset.AssetID == 0)
                    {
                        var purDate = (DataWrapper<DateTime>)domainObject;
                        purchaseDate = purDate.DataValue == GlobalConstants.MinimumDate;
                    }
                }

                return purchaseDate;
            });

            #endregion Asset validation rules

            #region Service, Warranty and Insurance rules

            // A next service date that is unset or non-editable passes; a set one earlier than the
            // purchase date wrapper's value fails.
            _nextServiceDatePurchaseDateRule = new SimpleRule("DataValue", "Next Service cannot be prior to Purchase Date.", domainObject =>
                                                                                                                        {
                                                                                                                            var invalidEntry = false;
                                                                                                                            var serNext = (DataWrapper<DateTime>)domainObject;

                                                                                                                            if (CurrentAsset != null && CurrentAsset.HasServiceTracking)
                                                                                                                            {
                                                                                                                                if (serNext.IsEditable && !_purchaseDateEmptyRule.ValidateRule(serNext) && serNext.DataValue != GlobalConstants.MinimumDate)
                                                                                                                                {
                                                                                                                                    invalidEntry = serNext.DataValue < _purchaseDate.DataValue;
                                                                                                                                }
                                                                                                                            }
                                                                                                                            return invalidEntry;
                                                                                                                        });

            // Passes the next service date to the last-service rule first. When that rule reports
            // it as earlier than the purchase date, this check is skipped, so that case is
            // reported only by the purchase date rule. Otherwise the next service date must not be
            // earlier than the last service date.
            _nextServiceDateLastServiceRule = new SimpleRule("DataValue", "Next Service cannot be prior Last Service Date.", domainObject =>
                                                                                                                               {
                                                                                                                                   var invalidEntry = false;
                                                                                                                                   var serNext = (DataWrapper<DateTime>)domainObject;

                                                                                                                                   if (CurrentAsset != null && CurrentAsset.HasServiceTracking)
                                                                                                                                   {
                                                                                                                                       if (serNext.IsEditable && !_lastServicePurchaseDateRule.ValidateRule(serNext) && serNext.DataValue != GlobalConstants.MinimumDate)
                                                                                                                                       {
                                                                                                                                           invalidEntry = serNext.DataValue < _serviceLast.DataValue;
                                                                                                                                       }
                                                                                                                                   }

                                                                                                                                   return invalidEntry;
                                                                                                                               });

            // Same shape as the next-service check against the purchase date, applied to the last
            // service date.
            _lastServicePurchaseDateRule = new SimpleRule("DataValue", "Last Service cannot be prior to Purchase Date.", domainObject =>
                                                                                                                      {
                                                                                                                          var invalidEntry = false;
                                                                                                                          var purchaseValue = (DataWrapper<DateTime>)domainObject;

                                                                                                                          if (CurrentAsset != null && CurrentAsset.HasServiceTracking)
                                                                                                                          {
                                                                                                                              if (purchaseValue.IsEditable && !_purchaseDateEmptyRule.ValidateRule(purchaseValue) && purchaseValue.DataValue != GlobalConstants.MinimumDate)
                                                                                                                              {
                                                                                                                                  invalidEntry = purchaseValue.DataValue < _purchaseDate.DataValue;
                                                                                                                              }
                                                                                                                          }
                                                                                                                          return invalidEntry;
                                                                                                                      });

            #endregion Service, Warranty and Insurance rules

            // Rules are attached to the backing fields, so each wrapper owns its rules. Their
            // results feed IsValid and the list of messages built in ValidateForm.
            _groupName.AddRule(_groupNameEmptyRule);

            _assetCode.AddRule(_assetCodeEmptyRule);
            _assetCode.AddRule(_assetCodeUniqueRule);
            _quantity.AddRule(_quantityZeroRule);
            _quantity.AddRule(_quantityZeroRule);
            // The purchase date carries both the financial year limit and the empty check. The
            // limit rule ignores dates the empty rule flags, so only one of the two can fail at a
            // time.
            _purchaseDate.AddRule(_purchaseDateRule);
            _purchaseDate.AddRule(_purchaseDateEmptyRule);

            _financeDeposit.AddRule(_financeDepositValidRule);
            _finLastPaymentDate.AddRule(_financeLastPaymentDateRule);

            _assetTypeID.AddRule(_assetTypeIDEmptyRule);

            _assetLocationID.AddRule(_assetLocationIDEmptyRule);

            _barcode.AddRule(_barcodeValidRule);

            _serviceNext.AddRule(_nextServiceDatePurchaseDateRule);
            _serviceNext.AddRule(_nextServiceDateLastServiceRule);
            _serviceLast.AddRule(_lastServicePurchaseDateRule);

            // Locations are loaded eagerly here. Setting AssetLocations to null later, as the
            // locations sink does, makes the getter load them again.
            AssetLocations = new ObservableCollectionWrapper<DOFixedAssetLocation>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocations(false));
            // The name handlers are already attached at this point. With no asset loaded, their
            // blank-name branch has nothing to clear.
            InsuranceCompanyName.DataValue = string.Empty;
            FinanceCompanyName.DataValue = string.Empty;
            IsFloat = true;
        }

        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            _viewAwareStatusService = viewAwareStatusService;
            _viewAwareStatusService.ViewLoaded += _viewAwareStatusService_ViewLoaded;
        }

        private void _viewAwareStatusService_ViewLoaded()
        {
        }
        #region Commands

        #region Save Command

        /// <summary>
        /// Checks whether the Save command is enabled
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            // Save is enabled in Add and Edit and disabled in Enquire. MoveSelectEntity uses the
            // same test to decide whether to save before moving to another asset.
            get
            {
                if (_currentViewMode != ViewMode.Enquire)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Save Command execution
        /// </summary>
        private void ExecuteSaveCommand(object args)
        {
            // A null parameter means save and close. Any other parameter must be a boxed bool;
            // false saves without closing the workspace or broadcasting FixedAsset.AssetSaved.
            var closeVM = true;
            if (args != null)
            {
                closeVM = (bool)args;
            }
            SaveAsset(closeVM);
        }

        /// <summary>
        /// Modularised in event the Loan Account is locking the asset also.
        /// </summary>
        private bool SaveAsset(bool closeVM)
        {
            // Returns true only when the server save call completed without throwing. A failed
            // validation or any exception gives false, and MoveSelectEntity relies on that before
            // it leaves the current asset.
            var successfulSave = false;

            try
            {
                // The wrappers are copied into CurrentAsset first, because ValidateForm reads
                // model values such as PurchaseValue, Quantity, PurchaseDate and Barcode, and
                // trims the barcode in the model.
                ConvertViewModelToDataModel();

                if (ValidateForm())
                {
                    try
                    {
                        // For a new asset, the local book values are written into every
                        // depreciation before the asset is marked confirmed. Once IsConfirmed is
                        // true, the parameterless CalculateUnconfirmedBookValue would skip them.
                        if (CurrentAsset.AssetID == 0)
                        {
                            CalculateUnconfirmedBookValue();
                            CurrentAsset.IsConfirmed = true;
                        }

                        // RecalculateDepn is true only if ValidateForm got a Yes to the question
                        // about a changed depreciation rate or type.
                        CurrentClientHelper.ClientFixedAsset.SaveFixedAsset(CurrentAsset, RecalculateDepn);

                        if (closeVM)
                        {
                            // The workspace is closed before FixedAsset.AssetSaved is broadcast to
                            // the other view models.
                            CloseWorkSpaceCommand.Execute(null);

                            Dispatcher.CurrentDispatcher.InvokeIfRequired(() => { Mediator.Instance.NotifyColleagues("FixedAsset.AssetSaved", true); });
                        }
                        successfulSave = true;
                    }
                    finally
                    {
                        // Runs whenever validation passed, whether the save succeeded or threw, so
                        // the lock on this asset code is released before the catch below reports
                        // any error. When validation fails, this block is never entered and the
                        // lock stays in place while the user corrects the form.
                        CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, CurrentUserSession.User.UserID);
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging and showing the error, the method returns false.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
            }

            return successfulSave;
        }
        #endregion Save Command

        #region Edit Command

        /// <summary>
        /// Checks whether the Locate command is enabled
        /// </summary>
        private bool CanExecuteEditViewCommand =>
            _currentViewMode == ViewMode.Enquire
            && CanEditAsset;

        public SimpleCommand<object, object> EditViewCommand { get; private set; }

        /// <summary>
        /// Locate Command execution
        /// </summary>
        private void ExecuteEditViewCommand()
        {
            // The asset switches to Edit only if the server grants the lock. It is then fetched
            // again by its code, so editing starts from the copy read after the lock was obtained.
            if (CurrentViewMode == ViewMode.Enquire)
            {
                if (CurrentAsset != null)
                {
                    if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, false, true))
                    {
                        // CurrentAsset is assigned while the mode is still Enquire, so its setter
                        // titles the tab for Enquire; the mode change on the next line retitles it
                        // for Edit.
                        CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(CurrentAsset.AssetCode);
                        CurrentViewMode = ViewMode.Edit;

                        RaiseFocusEvent("Description");
                    }
                }
            }
            else //If its currently in edit view set it back to Enquire view
            {
                CurrentViewMode = ViewMode.Enquire;
            }
        }
        #endregion Edit Command

        #region ValueSelected Command

        /// <summary>
        /// Checks whether the ValueSelected command is enabled
        /// </summary>
        private bool CanExecuteValueSelectedCommand => true;

        public SimpleCommand<object, object> ValueSelectedCommand { get; private set; }

        private void ExecuteValueSelectedCommand()
        {
            try
            {
                // Only broadcasts that the value tab was selected; the receivers decide what to
                // refresh.
                Mediator.Instance.NotifyColleagues("ValueTabSelectedMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
            }
        }


        #endregion ValueSelected Command

        #region FixedAssetSetupType Command

        /// <summary>
        /// Checks whether the CanExecuteFixedAssetSetupTypeCommand command is enabled
        /// </summary>
        private bool CanExecuteFixedAssetSetupTypeCommand => true;

        public SimpleCommand<object, object> FixedAssetSetupTypeCommand { get; private set; }

        /// <summary>
        /// FixedAssetSetupType Command execution
        /// </summary>
        private void ExecuteFixedAssetSetupTypeCommand()
        {
            try
            {
                // Removing before adding keeps exactly one subscription however often the command
                // runs. The handler also removes itself after the next type added.
                FixedAssetTypeAdded -= FixedAssetTypeAddedHandler;
                FixedAssetTypeAdded += FixedAssetTypeAddedHandler;

                // Opens the setup screen on its asset types tab through a Mediator message. A new
                // type comes back through FixedAsset.TypesChangedMessage and the
                // FixedAssetTypeAdded event.
                Mediator.Instance.NotifyColleagues("FixedAsset.SetupMessage", FixedAssetSetupViewModel.FixedAssetSetupTabs.AssetTypes);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion FixedAssetSetupType Command

        #region FixedAssetSetupLocation Command

        /// <summary>
        /// Checks whether the CanExecuteFixedAssetSetupLocationCommand command is enabled
        /// </summary>
        private bool CanExecuteFixedAssetSetupLocationCommand => true;

        public SimpleCommand<object, object> FixedAssetSetupLocationCommand { get; private set; }

        /// <summary>
        /// FixedAssetSetupLocation Command execution
        /// </summary>
        private void ExecuteFixedAssetSetupLocationCommand()
        {
            try
            {
                // Same single-subscription pattern as the type command. The new location arrives
                // through FixedAsset.LocationsAddedMessage, which raises FixedAssetLocationAdded.
                FixedAssetLocationAdded -= FixedAssetLocationAddedHandler;
                FixedAssetLocationAdded += FixedAssetLocationAddedHandler;

                Mediator.Instance.NotifyColleagues("FixedAsset.SetupMessage", FixedAssetSetupViewModel.FixedAssetSetupTabs.AssetLocations);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion FixedAssetSetupLocation Command

        #region FixedAssetSetupDepartment Command

        /// <summary>
        /// Checks whether the CanExecuteFixedAssetSetupDepartmentCommand command is enabled
        /// </summary>
        private bool CanExecuteFixedAssetSetupDepartmentCommand => true;

        public SimpleCommand<object, object> FixedAssetSetupDepartmentCommand { get; private set; }

        /// <summary>
        /// FixedAssetSetupDepartment Command execution
        /// </summary>
        private void ExecuteFixedAssetSetupDepartmentCommand()
        {
            try
            {
                // No follow-up event is used for departments. Staff.DepartmentsChangedMessage only
                // clears the list so that it reloads on the next read.
                Mediator.Instance.NotifyColleagues("FixedAsset.SetupMessage", FixedAssetSetupViewModel.FixedAssetSetupTabs.Departments);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion FixedAssetSetupDepartment Command

        #region OpenChangeAudit Command

        /// <summary>
        /// Checks whether the OpenChangeAudit command is enabled
        /// </summary>
        private bool CanExecuteOpenChangeAuditCommand => true;

        public SimpleCommand<object, object> OpenChangeAuditCommand { get; private set; }

        /// <summary>
        /// OpenChangeAudit Command execution
        /// </summary>
        private void ExecuteOpenChangeAuditCommand()
        {
            // Shows the change history of CurrentAsset in the generic window as a modal dialog.
            var changeAuditVM = new ChangeAuditViewModel();
            changeAuditVM.SelectedEntity = CurrentAsset;
            _uiVisualizerService.ShowDialog("Common.GenericWindow", changeAuditVM);
        }

        #endregion OpenChangeAudit Command

        #region SetAsDefaultEnquiry Command

        /// <summary>
        /// Checks whether the SetAsDefaultEnquiry command is enabled
        /// </summary>
        private bool CanExecuteSetAsDefaultEnquiryCommand => true;

        public SimpleCommand<object, object> SetAsDefaultEnquiryCommand { get; private set; }

        /// <summary>
        /// SetAsDefaultEnquiry Command execution
        /// </summary>
        private void ExecuteSetAsDefaultEnquiryCommand(object args)
        {
            try
            {
                // The parameter must be the tab index as a boxed int. It is stored in the user
                // preferences and becomes the tab DefaultSelectedTabIndex returns in Enquire mode.
                CurrentUserSession.UserPreferenceContext.FixedAsset_DefaultSelectedTabEnquiry = (int)args;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion SetAsDefaultEnquiry Command

        #region NextEntity Command

        /// <summary>
        /// Checks whether the NextEntity command is enabled
        /// </summary>
        private bool CanExecuteNextEntityCommand
        {
            get
            {
                // Navigation is possible only when the main window's current workspace is the
                // asset search view, whose result list is walked, and never in Add mode.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchFixedAssetViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> NextEntityCommand { get; private set; }

        /// <summary>
        /// NextEntity Command execution
        /// </summary>
        private void ExecuteNextEntityCommand()
        {
            try
            {
                // MoveSelectEntity does the saving, locking and loading; this method only reports
                // failures.
                MoveSelectEntity(EntityNavigation.Next);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion NextEntity Command

        #region PreviousEntity Command

        /// <summary>
        /// Checks whether the PreviousEntity command is enabled
        /// </summary>
        private bool CanExecutePreviousEntityCommand
        {
            get
            {
                // Same condition as the next-entity check.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchFixedAssetViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> PreviousEntityCommand { get; private set; }

        /// <summary>
        /// PreviousEntity Command execution
        /// </summary>
        private void ExecutePreviousEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Previous);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion PreviousEntity Command

        #region FirstEntity Command

        /// <summary>
        /// Checks whether the FirstEntity command is enabled
        /// </summary>
        private bool CanExecuteFirstEntityCommand
        {
            get
            {
                // Same condition as the next-entity check.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchFixedAssetViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> FirstEntityCommand { get; private set; }

        /// <summary>
        /// FirstEntity Command execution
        /// </summary>
        private void ExecuteFirstEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.First);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion FirstEntity Command

        #region LastEntity Command

        /// <summary>
        /// Checks whether the LastEntity command is enabled
        /// </summary>
        private bool CanExecuteLastEntityCommand
        {
            get
            {
                // Same condition as the next-entity check.
                if (MainVM != null && MainVM.WorkspacesCV != null && MainVM.WorkspacesCV.CurrentItem != null && MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(SearchFixedAssetViewModel)
                    && CurrentViewMode != ViewMode.Add)
                {
                    return true;
                }
                return false;
            }
        }

        public SimpleCommand<object, object> LastEntityCommand { get; private set; }

        /// <summary>
        /// LastEntity Command execution
        /// </summary>
        private void ExecuteLastEntityCommand()
        {
            try
            {
                MoveSelectEntity(EntityNavigation.Last);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion LastEntity Command
        #endregion Commands

        #region Model

        #region CurrentAsset

        /// <summary>
        /// Assigning an asset loads the whole screen. The value must not be null, because it is
        /// cloned and its depreciations are read. The copy is taken before the wrappers are filled,
        /// the title is built from the freshly filled code and description, and the depreciation
        /// view is rebuilt last.
        /// </summary>
        public DOFixedAsset CurrentAsset
        {
            get
            {
                return _currentAsset;
            }
            set
            {
                if (_currentAsset == value)
                {
                    return;
                }

                _currentAsset = value;
                _originalAsset = _currentAsset.DeepClone();

                // Fills the wrappers and child view models from the new asset, with the
                // recalculating handlers detached while the stored values are written.
                ConvertDataModelToViewModel();

                if (_currentViewMode == ViewMode.Edit)
                {
                    SetDisplayName("Edit");
                }
                else if (_currentViewMode == ViewMode.Enquire)
                {
                    SetDisplayName("Enquire");
                }

                NotifyPropertyChanged(_currentAssetEventArgs);

                var order = 0;
                // The handler is removed from the previous view and its position is kept, so the
                // same depreciation slot stays selected when moving to another asset; with no
                // previous view the position stays 0.
                if (_assetDepreciationCollectionView != null)
                {
                    _assetDepreciationCollectionView.CurrentChanged -= _assetDepreciationCollectionView_CurrentChanged;
                    order = _assetDepreciationCollectionView.CurrentPosition;
                }

                // GetDefaultView returns the collection's shared default view, the same one a
                // bound list uses, so this filter also hides inactive depreciations from the
                // screen.
                _assetDepreciationCollectionView = CollectionViewSource.GetDefaultView(_currentAsset.AssetDepreciations);
                _assetDepreciationCollectionView.Filter = item => (item as DOAssetDepreciation).IsActive;
                // Moving to -1 before subscribing and then back to the saved position makes
                // CurrentChanged fire for the new asset. That loads its book value and points the
                // transactions view at the selected depreciation.
                _assetDepreciationCollectionView.MoveCurrentToPosition(-1);
                _assetDepreciationCollectionView.CurrentChanged += _assetDepreciationCollectionView_CurrentChanged;
                _assetDepreciationCollectionView.MoveCurrentToPosition(order);
            }
        }

        /// <summary>
        /// Runs whenever the selected depreciation changes. A null current item, meaning nothing is
        /// selected, leaves the book value and the transactions view as they were.
        /// </summary>
        private void _assetDepreciationCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                GetBookValue((DOAssetDepreciation)sv.CurrentItem);

                TransactionsVM.SelectedDepreciation = (DOAssetDepreciation)sv.CurrentItem;
            }
        }

        /// <summary>
        /// Confirmed assets ask the server, keyed by the asset ID and the depreciation's LookupID.
        /// Unconfirmed assets use the local calculation, which also stores the book value on the
        /// depreciation itself.
        /// </summary>
        private void GetBookValue(DOAssetDepreciation assetDep)
        {
            if (CurrentAsset.IsConfirmed)
            {
                CurrentBookValue = CurrentClientHelper.ClientFixedAsset.CalculateBookValue(_currentAsset.AssetID, assetDep.Depreciation.LookupID);
            }
            else
            {
                CurrentBookValue = CalculateUnconfirmedBookValue(assetDep);
            }
        }

        /// <summary>
        /// For an unconfirmed asset, writes a freshly calculated book value into every
        /// depreciation, including inactive ones; the returned objects are discarded. Does nothing
        /// once the asset is confirmed.
        /// </summary>
        private void CalculateUnconfirmedBookValue()
        {
            if (!CurrentAsset.IsConfirmed)
            {
                //FA calculate unconfirmed book value
                foreach (var assetDep in CurrentAsset.AssetDepreciations)
                {
                    CalculateUnconfirmedBookValue(assetDep);
                }
            }
        }

        #endregion CurrentAsset

        /// <summary>
        /// Change args like this are built once from the property expression and reused for every
        /// notification of that property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentAssetEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.CurrentAsset);

        #region CurrentBookValue

        public DOFixedAssetBookValue CurrentBookValue
        {
            get
            {
                return _currentBookValue;
            }
            set
            {
                if (_currentBookValue == value)
                {
                    return;
                }

                _currentBookValue = value;

                NotifyPropertyChanged(_currentBookValueEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentBookValueEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.CurrentBookValue);

        #endregion CurrentBookValue

        #region CurrentViewMode

        /// <summary>
        /// Pushes the new mode into every child and depreciation view model, sets editability for
        /// all wrappers, then applies the exceptions for each mode. NotesVM stays null until an
        /// asset is loaded, so CurrentAsset has to be set before this setter runs. Every entry in
        /// DepreciationVMs must be an AssetDepreciationViewModel, because the loop casts each one.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                _currentViewMode = value;
                NotesVM.CurrentViewMode = _currentViewMode;
                ImagesVM.CurrentViewMode = _currentViewMode;
                DocumentsVM.CurrentViewMode = _currentViewMode;
                CustomFieldVM.CurrentViewMode = _currentViewMode;
                TransactionsVM.CurrentViewMode = _currentViewMode;

                foreach (AssetDepreciationViewModel depVM in DepreciationVMs)
                {
                    depVM.CurrentViewMode = _currentViewMode;
                }

                // Sets editability for the new mode. The switch below has to run after this call,
                // or SetMode would make AssetCode and PurchaseDate editable again.
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        DisplayName = "Add Fixed Asset";
                        // With automatic asset codes, the code field is locked even in Add mode,
                        // and focus goes to Description instead.
                        if (CurrentApplicationSettingContext.FixedAsset_AssetCodeAuto)
                        {
                            AssetCode.IsEditable = false;
                        }

                        // Posted at Loaded priority, so the focus request runs after pending data
                        // binding and rendering for the view. IsEditable is read only when the
                        // posted action runs.
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                if (AssetCode.IsEditable)
                                {
                                    RaiseFocusEvent("AssetCode");
                                }
                                else
                                {
                                    RaiseFocusEvent("Description");
                                }
                            }),
                            System.Windows.Threading.DispatcherPriority.Loaded);
                        break;

                    case ViewMode.Edit:
                        SetDisplayName("Edit");
                        //Settings initial settings
                        AssetCode.IsEditable = false;
                        // Edit mode also locks the purchase date and sets the quantity wrapper to
                        // 1, which ConvertViewModelToDataModel later writes into the model on
                        // save.
                        PurchaseDate.IsEditable = false;
                        Quantity.DataValue = 1;
                        // Every instance registered for FixedAsset.EditingMessage, this one
                        // included, sets CanEditAsset to false. That disables the Edit command on
                        // every open instance until OnDispose broadcasts false.
                        Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", true);

                        break;

                    case ViewMode.Enquire:
                        SetDisplayName("Enquire");
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        #endregion CurrentViewMode

        #region CurrentAssetType

        /// <summary>
        /// Selecting a type sets up the custom field view model for this asset and type, loads its
        /// fields, and selects the same type in the custom field setup list. Only in Add mode is
        /// the type passed to the depreciation view models. Assigning null only clears the field. A
        /// non-null type needs a loaded asset, because its AssetID is read.
        /// </summary>
        public DOFixedAssetType CurrentAssetType
        {
            get
            {
                return _currentAssetType;
            }
            set
            {
                if (_currentAssetType == value)
                {
                    return;
                }

                _currentAssetType = value;

                if (_currentAssetType != null)
                {
                    CustomFieldVM.Entity = InfusionEntity.FixedAsset;
                    CustomFieldVM.EntityID = CurrentAsset.AssetID;
                    CustomFieldVM.AssetTypeID = _currentAssetType.FixedAssetTypeID;
                    CustomFieldVM.GetCustomFields();
                    var cv = CollectionViewSource.GetDefaultView(CustomFieldVM.CustomFieldSetup.AssetTypes);
                    // Matched by ID, because the setup list holds its own type objects rather than
                    // the ones in AssetTypes.
                    var assetType = CustomFieldVM.CustomFieldSetup.AssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == _currentAssetType.FixedAssetTypeID);
                    cv.MoveCurrentTo(assetType);

                    if (CurrentViewMode == ViewMode.Add)
                    {
                        foreach (AssetDepreciationViewModel depVM in DepreciationVMs)
                        {
                            depVM.FixedAssetType = _currentAssetType;
                        }
                    }
                }

                NotifyPropertyChanged(_currentAssetTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentAssetTypeEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.CurrentAssetType);

        #endregion CurrentAssetType

        #region AssetTypes

        /// <summary>
        /// On first read every type is loaded and the one with ID 0 is removed. First throws if the
        /// server list has no such entry, so the list must contain it. Setting the property to
        /// null, as the types-changed sink does, makes the next read reload.
        /// </summary>
        public ObservableCollection<DOFixedAssetType> AssetTypes
        {
            get
            {
                if (_assetTypes == null)
                {
                    AssetTypes = new ObservableCollection<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false));
                    _assetTypes.Remove(_assetTypes.First(x => x.FixedAssetTypeID == 0));
                }
                return _assetTypes;
            }
            set
            {
                if (_assetTypes == value)
                {
                    return;
                }

                _assetTypes = value;

                NotifyPropertyChanged(_assetTypesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _assetTypesEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetTypes);

        #endregion AssetTypes

        #region AssetLocations

        public ObservableCollectionWrapper<DOFixedAssetLocation> AssetLocations
        {
            get
            {
                if (_assetLocations == null)
                {
                    // Reloads through the setter, so bindings are told about the new list.
                    AssetLocations = new ObservableCollectionWrapper<DOFixedAssetLocation>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocations(false));
                }
                return _assetLocations;
            }
            set
            {
                if (_assetLocations == value)
                {
                    return;
                }

                _assetLocations = value;

                NotifyPropertyChanged(_assetLocationsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _assetLocationsEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetLocations);

        #endregion AssetLocations

        #region AssetGroups

        public ObservableCollectionWrapper<DOFixedAssetGroup> AssetGroups
        {
            get
            {
                if (_assetGroups == null)
                {
                    // Assigned to the field directly, so the first load raises no change
                    // notification. No code in this class sets it back to null.
                    _assetGroups = new ObservableCollectionWrapper<DOFixedAssetGroup>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetGroups());
                }
                return _assetGroups;
            }
            set
            {
                if (_assetGroups == value)
                {
                    return;
                }

                _assetGroups = value;

                NotifyPropertyChanged(_assetGroupsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _assetGroupsEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetGroups);

        #endregion AssetGroups

        #region GroupName

        public DataWrapper<string> GroupName
        {
            get
            {
                return _groupName;
            }
            private set
            {
                if (_groupName == value)
                {
                    return;
                }

                _groupName = value;

                // Removing first keeps a single subscription if the same wrapper is assigned
                // again.
                _groupName.PropertyChanged -= _groupName_PropertyChanged;
                _groupName.PropertyChanged += _groupName_PropertyChanged;

                NotifyPropertyChanged(_groupNameChangeArgs);
            }
        }

        /// <summary>
        /// Turns the typed group name into CurrentAsset.GroupID by an exact, case-sensitive match,
        /// so "abc" does not find "ABC". An unknown name sets GroupID to 0. Needs a loaded asset
        /// whenever the name changes.
        /// </summary>
        private void _groupName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                var groupName = AssetGroups.FirstOrDefault(x => x.GroupName == _groupName.DataValue);
                if (groupName != null)
                {
                    CurrentAsset.GroupID = groupName.FixedAssetGroupID;
                }
                else
                {
                    CurrentAsset.GroupID = 0;
                }
            }
        }

        private static readonly PropertyChangedEventArgs _groupNameChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.GroupName);

        #endregion GroupName

        #region AssetCode

        public DataWrapper<string> AssetCode
        {
            get
            {
                return _assetCode;
            }
            private set
            {
                if (_assetCode == value)
                {
                    return;
                }

                _assetCode = value;

                NotifyPropertyChanged(_assetCodeChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _assetCodeChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetCode);

        #endregion AssetCode

        #region Description

        public DataWrapper<string> Description
        {
            get
            {
                return _description;
            }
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
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.Description);

        #endregion Description

        #region PurchaseDate

        public DataWrapper<DateTime> PurchaseDate
        {
            get
            {
                return _purchaseDate;
            }
            private set
            {
                if (_purchaseDate == value)
                {
                    return;
                }

                _purchaseDate = value;

                NotifyPropertyChanged(_purchaseDateChangeArgs);
                // Also notifies DepreciationVMs, through the args named workspacesChangeArgs.
                NotifyPropertyChanged(workspacesChangeArgs);
            }
        }

        /// <summary>
        /// Attached only in ConvertDataModelToViewModel, once the stored date has been written. A
        /// new date goes into every depreciation view model. Listeners then get the ex-GST value,
        /// which uses the tax rate for the purchase date, and a book value recalculation request,
        /// since the local calculation compares the purchase date with the financial year.
        /// </summary>
        private void _purchaseDate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                foreach (AssetDepreciationViewModel depVM in DepreciationVMs)
                {
                    depVM.PurchaseDate = _purchaseDate.DataValue;
                }

                Mediator.Instance.NotifyColleagues("FixedAsset.PurchaseValueChangedMessage", _purchaseValue.DataValue);

                Mediator.Instance.NotifyColleagues("FixedAsset.RecalculateBookValueMessage", true);
            }
        }

        private static readonly PropertyChangedEventArgs _purchaseDateChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.PurchaseDate);

        #endregion PurchaseDate

        #region SoldDate

        public DataWrapper<DateTime> SoldDate
        {
            get
            {
                return _soldDate;
            }
            private set
            {
                if (_soldDate == value)
                {
                    return;
                }

                _soldDate = value;

                NotifyPropertyChanged(_soldDateChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _soldDateChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.SoldDate);

        #endregion SoldDate

        #region AssetTypeID

        public DataWrapper<int> AssetTypeID
        {
            get
            {
                return _assetTypeID;
            }
            private set
            {
                if (_assetTypeID == value)
                {
                    return;
                }

                _assetTypeID = value;

                NotifyPropertyChanged(_assetTypeIDChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _assetTypeIDChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetTypeID);

        #endregion AssetTypeID

        #region AssetLocationID

        public DataWrapper<int> AssetLocationID
        {
            get
            {
                return _assetLocationID;
            }
            private set
            {
                if (_assetLocationID == value)
                {
                    return;
                }

                _assetLocationID = value;

                NotifyPropertyChanged(_assetLocationIDChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _assetLocationIDChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.AssetLocationID);

        #endregion AssetLocationID

        #region SerialNumber

        public DataWrapper<string> SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            private set
            {
                if (_serialNumber == value)
                {
                    return;
                }

                _serialNumber = value;

                NotifyPropertyChanged(_serialNumberChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _serialNumberChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.SerialNumber);

        #endregion SerialNumber

        #region Barcode

        public DataWrapper<string> Barcode
        {
            get
            {
                return _barcode;
            }
            private set
            {
                if (_barcode == value)
                {
                    return;
                }

                _barcode = value;

                NotifyPropertyChanged(_barcodeChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _barcodeChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.Barcode);

        #endregion Barcode

        #region Quantity

        public DataWrapper<double> Quantity
        {
            get
            {
                return _quantity;
            }
            private set
            {
                if (_quantity == value)
                {
                    return;
                }

                _quantity = value;

                NotifyPropertyChanged(_quantityChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _quantityChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.Quantity);

        #endregion Quantity

        #region Departments

        /// <summary>
        /// Loaded from the cached department lookup on first read. DepartmentsChangedMessageSink
        /// sets it to null so the next read reloads it.
        /// </summary>
        public AddRangeObservableCollection<DOLookupExternal> Departments
        {
            get
            {
                if (_departments == null)
                {
                    Departments = new AddRangeObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Department, false));
                }
                return _departments;
            }
            set
            {
                if (_departments == value)
                {
                    return;
                }

                _departments = value;

                NotifyPropertyChanged(_departmentsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _departmentsEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.Departments);

        #endregion Departments

        #region Department

        public DataWrapper<int> Department
        {
            get
            {
                // Reading the wrapper replaces a 0 with the first department's LookupID whenever
                // departments exist. An asset stored with DepartmentID 0 therefore shows, and is
                // saved with, the first department once this getter runs again after loading.
                if (_department.DataValue == 0 && Departments != null && Departments.Count != 0)
                {
                    _department.DataValue = Departments[0].LookupID;
                }
                return _department;
            }
            private set
            {
                if (_department == value)
                {
                    return;
                }

                _department = value;

                NotifyPropertyChanged(_departmentChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _departmentChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.Department);

        #endregion Department

        #region PurchaseValueIncludingGST

        public DataWrapper<double> PurchaseValueIncludingGST
        {
            get
            {
                return _purchaseValIncGST;
            }
            private set
            {
                if (_purchaseValIncGST == value)
                {
                    return;
                }

                _purchaseValIncGST = value;

                NotifyPropertyChanged(_purchaseValIncGSTChangeArgs);
                // The setter only detaches the handler; ConvertDataModelToViewModel attaches it.
                if (_purchaseValIncGST != null)
                {
                    _purchaseValIncGST.PropertyChanged -= _purchaseValIncGST_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// When the GST-inclusive value changes, the ex-GST value is derived from it. The ex-GST
        /// handler is detached around the call, so writing the ex-GST wrapper does not derive the
        /// inclusive value back and start a loop. The model and the listeners then receive the new
        /// ex-GST value.
        /// </summary>
        private void _purchaseValIncGST_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                if (CurrentAsset != null)
                {
                    _purchaseValue.PropertyChanged -= _purchaseValue_PropertyChanged;
                    CalculateAssetPurchaseValue(GSTExempt.DataValue, _purchaseValIncGST.DataValue, _purchaseValue.DataValue, false);
                    _purchaseValue.PropertyChanged += _purchaseValue_PropertyChanged;
                    CurrentAsset.PurchaseValue = _purchaseValue.DataValue;

                    Mediator.Instance.NotifyColleaguesAsync("FixedAsset.PurchaseValueChangedMessage", _purchaseValue.DataValue);

                    Mediator.Instance.NotifyColleaguesAsync("FixedAsset.RecalculateBookValueMessage", true);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _purchaseValIncGSTChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.PurchaseValueIncludingGST);

        #endregion PurchaseValueIncludingGST

        #region PurchaseValue

        public DataWrapper<double> PurchaseValue
        {
            get
            {
                return _purchaseValue;
            }
            set
            {
                if (_purchaseValue == value)
                {
                    return;
                }

                _purchaseValue = value;

                NotifyPropertyChanged(_purchaseValueChangeArgs);
                if (_purchaseValue != null)
                {
                    _purchaseValue.PropertyChanged -= _purchaseValue_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A typed ex-GST value clears GST exemption, with the exemption handler detached so that
        /// reset does not recalculate from the inclusive value. It then derives the inclusive
        /// value, with the inclusive handler detached for the same reason, and passes the ex-GST
        /// value to the model and the listeners.
        /// </summary>
        private void _purchaseValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                if (CurrentAsset != null)
                {
                    _gstExempt.PropertyChanged -= _gstExempt_PropertyChanged;
                    GSTExempt.DataValue = false;
                    _gstExempt.PropertyChanged += _gstExempt_PropertyChanged;

                    _purchaseValIncGST.PropertyChanged -= _purchaseValIncGST_PropertyChanged;
                    CalculateAssetPurchaseValue(GSTExempt.DataValue, _purchaseValIncGST.DataValue, _purchaseValue.DataValue, true);
                    _purchaseValIncGST.PropertyChanged += _purchaseValIncGST_PropertyChanged;

                    CurrentAsset.PurchaseValue = _purchaseValue.DataValue;

                    Mediator.Instance.NotifyColleaguesAsync("FixedAsset.PurchaseValueChangedMessage", _purchaseValue.DataValue);

                    Mediator.Instance.NotifyColleaguesAsync("FixedAsset.RecalculateBookValueMessage", true);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _purchaseValueChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.PurchaseValue);

        #endregion PurchaseValue

        #region GSTExempt

        public DataWrapper<bool> GSTExempt
        {
            get
            {
                return _gstExempt;
            }
            private set
            {
                if (_gstExempt == value)
                {
                    return;
                }

                _gstExempt = value;

                NotifyPropertyChanged(_gstExemptChangeArgs);
            }
        }

        /// <summary>
        /// Toggling exemption derives the ex-GST value again from the inclusive one: an exempt
        /// asset copies it unchanged, otherwise the tax rate for the purchase date is applied.
        /// Invoke at Send priority runs synchronously, so the model receives the new value on the
        /// lines that follow. No null check on CurrentAsset is needed, because the handler is
        /// attached only after an asset is loaded.
        /// </summary>
        private void _gstExempt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                _purchaseValue.PropertyChanged -= _purchaseValue_PropertyChanged;
                Dispatcher.CurrentDispatcher.Invoke(new Action(() => CalculateAssetPurchaseValue(GSTExempt.DataValue, _purchaseValIncGST.DataValue, _purchaseValue.DataValue, false)), System.Windows.Threading.DispatcherPriority.Send);
                _purchaseValue.PropertyChanged += _purchaseValue_PropertyChanged;

                // Tells bindings on the PurchaseValue property to refresh as well.
                NotifyPropertyChanged(_purchaseValueChangeArgs);
                CurrentAsset.PurchaseValue = _purchaseValue.DataValue;

                Mediator.Instance.NotifyColleagues("FixedAsset.RecalculateBookValueMessage", true);

                Mediator.Instance.NotifyColleagues("FixedAsset.PurchaseValueChangedMessage", _purchaseValue.DataValue);
            }
        }

        private static readonly PropertyChangedEventArgs _gstExemptChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.GSTExempt);

        #endregion GSTExempt

        #region StaffMembers

        public ObservableCollectionWrapper<DOStaffResult> StaffMembers
        {
            get
            {
                // Loaded through the setter, which also hooks the list's default view.
                if (_staffMembers == null)
                {
                    StaffMembers = new ObservableCollectionWrapper<DOStaffResult>(CurrentClientHelper.ClientStaff.GetAllStaffResult());
                }
                return _staffMembers;
            }
            set
            {
                if (_staffMembers == value)
                {
                    return;
                }

                _staffMembers = value;

                NotifyPropertyChanged(_staffMembersEventArgs);

                // Every assignment hooks the list's default view; removing first keeps a single
                // subscription if the same view is hooked again.
                var cvsStaff = CollectionViewSource.GetDefaultView(_staffMembers);
                cvsStaff.CurrentChanged -= cvsStaff_CurrentChanged;
                cvsStaff.CurrentChanged += cvsStaff_CurrentChanged;
            }
        }

        /// <summary>
        /// Choosing a staff member writes their StaffMemberID into CurrentAsset.AssignedToID; a
        /// loaded asset is required.
        /// </summary>
        private void cvsStaff_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                CurrentAsset.AssignedToID = ((DOStaffResult)sv.CurrentItem).StaffMemberID;
            }
        }

        public static readonly PropertyChangedEventArgs _staffMembersEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.StaffMembers);

        #endregion StaffMembers

        #region FinanceCompanies

        public ObservableCollectionWrapper<DOLookupExternal> FinanceCompanies
        {
            get
            {
                if (_financeCompanies == null)
                {
                    // Created on first read, which ConvertDataModelToViewModel triggers when
                    // loading the first asset. For an asset without a finance company, the view is
                    // moved off every item before the handler is attached, so nothing appears
                    // selected and no ID is written. Each later selection writes its LookupID into
                    // CurrentAsset.FinanceCompanyID.
                    _financeCompanies = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Finance, false));
                    var cv = CollectionViewSource.GetDefaultView(_financeCompanies);

                    if (CurrentAsset != null && CurrentAsset.FinanceCompanyID == 0)
                    {
                        cv.MoveCurrentToPosition(-1);
                    }
                    cv.CurrentChanged -= finCompanies_CurrentChanged;
                    cv.CurrentChanged += finCompanies_CurrentChanged;
                }
                return _financeCompanies;
            }
        }

        private void finCompanies_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                CurrentAsset.FinanceCompanyID = ((DOLookupExternal)sv.CurrentItem).LookupID;
            }
        }

        #region FinanceCompanyName

        public DataWrapper<string> FinanceCompanyName
        {
            get
            {
                return _financeCompanyName;
            }
            private set
            {
                if (_financeCompanyName == value)
                {
                    return;
                }

                _financeCompanyName = value;

                NotifyPropertyChanged(_financeCompanyNameChangeArgs);

                _financeCompanyName.PropertyChanged += _financeCompanyName_PropertyChanged;
            }
        }

        /// <summary>
        /// Matches the typed name against the company descriptions exactly, so "abc" does not find
        /// "ABC". For an unknown name the user is asked; Yes saves a new lookup, adds it and
        /// selects it, and finCompanies_CurrentChanged then stores its ID. No clears the text,
        /// which re-enters this handler with blank text and sets FinanceCompanyID to 0.
        /// </summary>
        private void _financeCompanyName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue")
                && !string.IsNullOrWhiteSpace(_financeCompanyName.DataValue)
                && FinanceCompanies.FirstOrDefault(x => x.Description == _financeCompanyName.DataValue) == null)
            {
                if (_messageBoxService.ShowYesNo("The entered Finance Company was not found." + Environment.NewLine + "Do you wish to create '" + _financeCompanyName.DataValue + "' now?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    var fin = CurrentClientHelper.ClientLookup.SaveLookupExternalNew(_financeCompanyName.DataValue, LookupExternal.Finance);
                    FinanceCompanies.Add(fin);
                    var cv = CollectionViewSource.GetDefaultView(_financeCompanies);
                    cv.MoveCurrentTo(fin);
                }
                else
                {
                    FinanceCompanyName.DataValue = string.Empty;
                }
            }
            else if (string.IsNullOrWhiteSpace(_financeCompanyName.DataValue))
            {
                if (CurrentAsset != null)
                {
                    CurrentAsset.FinanceCompanyID = 0;
                }
            }
        }

        private static readonly PropertyChangedEventArgs _financeCompanyNameChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.FinanceCompanyName);

        #endregion FinanceCompanyName

        #region FinanceDeposit

        public DataWrapper<double> FinanceDeposit
        {
            get
            {
                return _financeDeposit;
            }
            private set
            {
                if (_financeDeposit == value)
                {
                    return;
                }

                _financeDeposit = value;

                NotifyPropertyChanged(_financeDepositChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _financeDepositChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.FinanceDeposit);

        #endregion FinanceDeposit

        #region FinLastPaymentDate

        public DataWrapper<DateTime> FinLastPaymentDate
        {
            get
            {
                return _finLastPaymentDate;
            }
            private set
            {
                if (_finLastPaymentDate == value)
                {
                    return;
                }

                _finLastPaymentDate = value;

                NotifyPropertyChanged(_finLastPaymentDateChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _finLastPaymentDateChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.FinLastPaymentDate);

        #endregion FinLastPaymentDate

        #region PaymentTypes

        /// <summary>
        /// Fetched once from the cached lookup; without a setter, the list is never reloaded while
        /// this view model exists.
        /// </summary>
        public List<DOLookupExternal> PaymentTypes
        {
            get
            {
                if (_paymentTypes == null)
                {
                    _paymentTypes = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.PaymentType, false);
                }
                return _paymentTypes;
            }
        }

        #endregion PaymentTypes

        #region PaymentFrequencies

        public List<DOLookupInternal> PaymentFrequencies
        {
            get
            {
                if (_paymentFrequencies == null)
                {
                    _paymentFrequencies = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FixedAssetPaymentFrequency);
                }
                return _paymentFrequencies;
            }
        }

        #endregion PaymentFrequencies

        #region FrequencyTypes

        public List<DOLookupInternal> FrequencyTypes
        {
            get
            {
                if (_frequencyTypes == null)
                {
                    _frequencyTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.FixedAssetServiceFrequency);
                }
                return _frequencyTypes;
            }
        }

        #endregion FrequencyTypes

        #region InsuranceCompanies

        public ObservableCollectionWrapper<DOLookupExternal> InsuranceCompanies
        {
            get
            {
                if (_insuranceCompanies == null)
                {
                    // Uses the same scheme as FinanceCompanies: the selection is cleared for an
                    // asset without an insurance company, and each later selection writes
                    // CurrentAsset.InsuranceCompanyID.
                    _insuranceCompanies = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Insurance, false));
                    var cv = CollectionViewSource.GetDefaultView(_insuranceCompanies);

                    if (CurrentAsset != null && CurrentAsset.InsuranceCompanyID == 0)
                    {
                        cv.MoveCurrentToPosition(-1);
                    }
                    cv.CurrentChanged -= insCompanies_CurrentChanged;
                    cv.CurrentChanged += insCompanies_CurrentChanged;
                }
                return _insuranceCompanies;
            }
            set
            {
                if (_insuranceCompanies == value)
                {
                    return;
                }

                _insuranceCompanies = value;

                NotifyPropertyChanged(_insuranceCompaniesEventArgs);
            }
        }

        private void insCompanies_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                CurrentAsset.InsuranceCompanyID = ((DOLookupExternal)sv.CurrentItem).LookupID;
            }
        }

        public static readonly PropertyChangedEventArgs _insuranceCompaniesEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.InsuranceCompanies);

        #region InsuranceCompanyName

        public DataWrapper<string> InsuranceCompanyName
        {
            get
            {
                return _insuranceCompanyName;
            }
            private set
            {
                if (_insuranceCompanyName == value)
                {
                    return;
                }

                _insuranceCompanyName = value;

                NotifyPropertyChanged(_insuranceCompanyNameChangeArgs);

                _insuranceCompanyName.PropertyChanged += _insuranceCompanyName_PropertyChanged;
            }
        }

        /// <summary>
        /// Mirrors the finance company name handler: an unknown name can be created and selected,
        /// and a refusal or a blank name resets InsuranceCompanyID to 0.
        /// </summary>
        private void _insuranceCompanyName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue")
                && !string.IsNullOrWhiteSpace(_insuranceCompanyName.DataValue)
                && InsuranceCompanies.FirstOrDefault(x => x.Description == _insuranceCompanyName.DataValue) == null)
            {
                if (_messageBoxService.ShowYesNo("The entered Insurance Company was not found." + Environment.NewLine + "Do you wish to create '" + _insuranceCompanyName.DataValue + "' now?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    var ins = CurrentClientHelper.ClientLookup.SaveLookupExternalNew(_insuranceCompanyName.DataValue, LookupExternal.Insurance);
                    InsuranceCompanies.Add(ins);
                    var cv = CollectionViewSource.GetDefaultView(_insuranceCompanies);
                    cv.MoveCurrentTo(ins);
                }
                else
                {
                    InsuranceCompanyName.DataValue = string.Empty;
                }
            }
            else if (string.IsNullOrWhiteSpace(_insuranceCompanyName.DataValue))
            {
                if (CurrentAsset != null)
                {
                    CurrentAsset.InsuranceCompanyID = 0;
                }
            }
        }

        private static readonly PropertyChangedEventArgs _insuranceCompanyNameChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.InsuranceCompanyName);

        #endregion InsuranceCompanyName

        #region InsPolicyNum

        public DataWrapper<string> InsPolicyNum
        {
            get
            {
                return _insPolicyNum;
            }
            private set
            {
                if (_insPolicyNum == value)
                {
                    return;
                }

                _insPolicyNum = value;

                NotifyPropertyChanged(_insPolicyNumChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _insPolicyNumChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.InsPolicyNum);

        #endregion InsPolicyNum

        #region InsuranceTypes

        public ObservableCollectionWrapper<DOLookupExternal> InsuranceTypes
        {
            get
            {
                if (_insuranceTypes == null)
                {
                    // Each selection writes CurrentAsset.InsuranceTypeID. Unlike the company
                    // lists, the view is not moved off every item for an asset without an
                    // insurance type.
                    _insuranceTypes = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.InsuranceType, false));
                    var cv = CollectionViewSource.GetDefaultView(_insuranceTypes);
                    cv.CurrentChanged -= insTypes_CurrentChanged;
                    cv.CurrentChanged += insTypes_CurrentChanged;
                }
                return _insuranceTypes;
            }
            set
            {
                if (_insuranceTypes == value)
                {
                    return;
                }

                _insuranceTypes = value;

                NotifyPropertyChanged(_insuranceTypesEventArgs);
            }
        }

        private void insTypes_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                CurrentAsset.InsuranceTypeID = ((DOLookupExternal)sv.CurrentItem).LookupID;
            }
        }

        public static readonly PropertyChangedEventArgs _insuranceTypesEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.InsuranceTypes);

        #region InsuranceTypeName

        public DataWrapper<string> InsuranceTypeName
        {
            get
            {
                return _insuranceTypeName;
            }
            private set
            {
                if (_insuranceTypeName == value)
                {
                    return;
                }

                _insuranceTypeName = value;

                NotifyPropertyChanged(_insuranceTypeNameChangeArgs);

                _insuranceTypeName.PropertyChanged += _insuranceTypeName_PropertyChanged;
            }
        }

        /// <summary>
        /// Unknown insurance types are created without asking. The user is only informed, then the
        /// new entry is saved, added and selected, which stores its ID. Blank text changes nothing,
        /// so clearing the name keeps the insurance type ID already in the model.
        /// </summary>
        private void _insuranceTypeName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataValue"))
            {
                if (!string.IsNullOrWhiteSpace(_insuranceTypeName.DataValue))
                {
                    var insType = InsuranceTypes.FirstOrDefault(x => x.Description == _insuranceTypeName.DataValue);

                    if (insType == null)
                    {
                        _messageBoxService.ShowInformation("The entered insurance type was not found." + Environment.NewLine + "'" + _insuranceTypeName.DataValue + "' will be created now.");
                        var insTypeNew = CurrentClientHelper.ClientLookup.SaveLookupExternalNew(_insuranceTypeName.DataValue, LookupExternal.InsuranceType);
                        InsuranceTypes.Add(insTypeNew);
                        var cv = CollectionViewSource.GetDefaultView(_insuranceTypes);
                        cv.MoveCurrentTo(insTypeNew);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs _insuranceTypeNameChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.InsuranceTypeName);

        #endregion InsuranceTypeName

        #endregion InsuranceTypes

        #endregion InsuranceCompanies

        #endregion FinanceCompanies

        #region Depreciations

        private static System.ComponentModel.PropertyChangedEventArgs workspacesChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.DepreciationVMs);

        ObservableCollection<ViewModelBase> _depreciationVMs = new ObservableCollection<ViewModelBase>();

        /// <summary>
        /// One view model per active depreciation of the current asset, rebuilt on every load.
        /// Mode, purchase date and, in Add mode, asset type changes are pushed into each one, and
        /// each one's validity counts toward IsValid.
        /// </summary>
        public ObservableCollection<ViewModelBase> DepreciationVMs
        {
            get
            {
                return _depreciationVMs;
            }
            set
            {
                if (_depreciationVMs == null)
                {
                    _depreciationVMs = value;
                    NotifyPropertyChanged(workspacesChangeArgs);
                }
            }
        }

        #endregion Depreciations

        #region ImagesVM

        public ImagesViewModel ImagesVM
        {
            get
            {
                // Created on first read for the fixed asset entity; each load replaces its
                // thumbnails.
                if (_imagesVm == null)
                {
                    _imagesVm = new ImagesViewModel(InfusionEntity.FixedAsset);
                }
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

        public static readonly PropertyChangedEventArgs _imagesVmEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.ImagesVM);

        #endregion ImagesVM

        #region DocumentsVM

        public DocumentsViewModel DocumentsVM
        {
            get
            {
                if (_documentsVM == null)
                {
                    _documentsVM = new DocumentsViewModel(InfusionEntity.FixedAsset);
                }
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

        public static readonly PropertyChangedEventArgs _documentsVMEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.DocumentsVM);

        #endregion DocumentsVM

        #region NotesVM

        public NoteViewModel NotesVM
        {
            get
            {
                // Created only once an asset is loaded, using that asset's ID. Later loads reuse
                // the same instance and only replace its Notes collection.
                if (_notesViewModel == null && CurrentAsset != null)
                {
                    _notesViewModel = new NoteViewModel(_currentAsset.AssetID, InfusionEntity.FixedAsset);
                }
                return _notesViewModel;
            }
            set
            {
                if (_notesViewModel == value)
                {
                    return;
                }

                _notesViewModel = value;

                NotifyPropertyChanged(_notesViewModelEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _notesViewModelEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.NotesVM);

        #region ShowRecentNotes

        public bool ShowRecentNotes
        {
            get
            {
                return _showRecentNotes;
            }
            set
            {
                if (_showRecentNotes == value)
                {
                    return;
                }

                _showRecentNotes = value;

                NotifyPropertyChanged(_showRecentNotesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showRecentNotesEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.ShowRecentNotes);

        #endregion ShowRecentNotes

        #region RecentNotes

        public ObservableCollectionWrapper<DONoteValue> RecentNotes
        {
            get
            {
                // Each read scans all notes for the latest UpdatedDate. The >= test lets a later
                // note in the list win a tie: with two notes sharing the latest date, the second
                // one is shown. It wraps that note in a new collection and sets ShowRecentNotes.
                // With no notes the flag is cleared, but any collection built earlier is still
                // returned. The field is written directly, so the getter raises no change
                // notification.
                if (NotesVM != null && NotesVM.Notes != null)
                {
                    DONoteValue order = null;
                    var date = GlobalConstants.MinimumDate;
                    foreach (DONoteValue dono in NotesVM.Notes)
                    {
                        if (dono.UpdatedDate >= date)
                        {
                            date = dono.UpdatedDate;
                            order = dono;
                        }
                    }

                    if (order != null)
                    {
                        _recentNotes = new ObservableCollectionWrapper<DONoteValue>(new List<DONoteValue> { order });
                        ShowRecentNotes = true;
                    }
                    else
                    {
                        ShowRecentNotes = false;
                    }
                }
                else
                {
                    ShowRecentNotes = false;
                }
                return _recentNotes;
            }
            set
            {
                if (_recentNotes == value)
                {
                    return;
                }

                _recentNotes = value;

                NotifyPropertyChanged(_recentNotesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _recentNotesEventArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.RecentNotes);

        #endregion RecentNotes

        #endregion NotesVM

        #region TransactionsVM

        public AssetTransactionViewModel TransactionsVM
        {
            get
            {
                if (_transactionsVM == null)
                {
                    // Created on first read, with ParentVM set to this view model. It receives the
                    // current asset on each load and the selected depreciation from the
                    // depreciation view.
                    _transactionsVM = new AssetTransactionViewModel();
                    _transactionsVM.ParentVM = this;
                }
                return _transactionsVM;
            }
            set
            {
                if (_transactionsVM == value)
                {
                    return;
                }

                _transactionsVM = value;

                NotifyPropertyChanged(_transactionsVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _transactionsVMEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.TransactionsVM);

        #endregion TransactionsVM

        #region CustomFieldVM

        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                if (_customFieldVM == null)
                {
                    // Created through the setter, so bindings are told about the new instance.
                    CustomFieldVM = new EntityCustomFieldViewModel(InfusionEntity.FixedAsset);
                }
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
        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.CustomFieldVM);

        #endregion CustomFieldVM

        #region CanEditAsset

        public bool CanEditAsset
        {
            get
            {
                // Starts false, so the Edit command stays disabled until this is set.
                // EditingFixedAssetMessageSink sets it to the opposite of the broadcast editing
                // flag.
                return _canEditAsset;
            }
            set
            {
                if (_canEditAsset == value)
                {
                    return;
                }

                _canEditAsset = value;

                NotifyPropertyChanged(_canEditAssetEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditAssetEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.CanEditAsset);

        #endregion CanEditAsset

        #region IsInAddMode

        public bool IsInAddMode => CurrentViewMode == ViewMode.Add;

        public static readonly PropertyChangedEventArgs _isInAddModeEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.IsInAddMode);

        #endregion IsInAddMode

        #region ZeroPurchaseValue

        /// <summary>
        /// Remembers a Yes to the zero purchase value question, so later save attempts for the same
        /// asset do not ask again.
        /// </summary>
        public bool ZeroPurchaseValue { get; set; }

        #endregion ZeroPurchaseValue

        #region ServiceLast

        public DataWrapper<DateTime> ServiceLast
        {
            get
            {
                return _serviceLast;
            }
            private set
            {
                if (_serviceLast == value)
                {
                    return;
                }

                _serviceLast = value;

                NotifyPropertyChanged(_serviceLastChangeArgs);

                _serviceLast.PropertyChanged -= _serviceLast_PropertyChanged;
                _serviceLast.PropertyChanged += _serviceLast_PropertyChanged;
            }
        }

        /// <summary>
        /// Recalculates on any property change of the wrapper, not only DataValue. ServiceFrequency
        /// uses the same handler.
        /// </summary>
        private void _serviceLast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GetNextServiceDate();
        }

        private void GetNextServiceDate()
        {
            // Outside Add mode, a frequency of 0 leaves the next service date untouched; in Add
            // mode the date is calculated even for 0. The base date is the last service date, or
            // the purchase date when no last service has been entered (minimum date). The result
            // overwrites ServiceNext.
            if (CurrentViewMode != ViewMode.Add)
            {
                if (_serviceFrequency.DataValue == 0)
                {
                    return;
                }
            }

            if (CurrentAsset != null)
            {
                var getDate = _serviceLast.DataValue;
                if (getDate == GlobalConstants.MinimumDate)
                {
                    getDate = _purchaseDate.DataValue;
                }

                // ServiceFreqType reads CurrentAsset, which the check above guarantees is loaded.
                _serviceNext.DataValue = GlobalFunctions.CalculateNextDate(getDate, ServiceFrequency.DataValue, ServiceFreqType);
            }
        }

        private static readonly PropertyChangedEventArgs _serviceLastChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.ServiceLast);

        #endregion ServiceLast

        #region ServiceNext

        public DataWrapper<DateTime> ServiceNext
        {
            get
            {
                return _serviceNext;
            }
            private set
            {
                if (_serviceNext == value)
                {
                    return;
                }

                _serviceNext = value;

                NotifyPropertyChanged(_serviceNextChangeArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _serviceNextChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.ServiceNext);

        #endregion ServiceNext

        #region ServiceFrequency

        public DataWrapper<int> ServiceFrequency
        {
            get
            {
                return _serviceFrequency;
            }
            private set
            {
                if (_serviceFrequency == value)
                {
                    return;
                }

                _serviceFrequency = value;

                NotifyPropertyChanged(_serviceFrequencyChangeArgs);

                _serviceFrequency.PropertyChanged -= _serviceLast_PropertyChanged;
                _serviceFrequency.PropertyChanged += _serviceLast_PropertyChanged;
            }
        }

        private static readonly PropertyChangedEventArgs _serviceFrequencyChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.ServiceFrequency);

        #endregion ServiceFrequency

        #region ServiceFreqType

        /// <summary>
        /// Stored directly on CurrentAsset rather than in a wrapper, so ConvertViewModelToDataModel
        /// has nothing to copy for it. A change recalculates the next service date. Reading or
        /// writing it needs a loaded asset.
        /// </summary>
        public AssetFinanceFreqType ServiceFreqType
        {
            get
            {
                return CurrentAsset.ServiceFreqType;
            }
            set
            {
                if (CurrentAsset.ServiceFreqType != value)
                {
                    CurrentAsset.ServiceFreqType = value;

                    NotifyPropertyChanged(_serviceFreqTypeEventArgs);

                    GetNextServiceDate();
                }
            }
        }

        public static readonly PropertyChangedEventArgs _serviceFreqTypeEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.ServiceFreqType);

        #endregion ServiceFreqType

        #region WarrantyTypes

        public ObservableCollectionWrapper<DOLookupExternal> WarrantyTypes
        {
            get
            {
                if (_warrantyTypes == null)
                {
                    // Each selection writes CurrentAsset.WarrantyTypeID. As with insurance types,
                    // the view is not cleared for an asset without one.
                    _warrantyTypes = new ObservableCollectionWrapper<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.Warranty, false));
                    var cv = CollectionViewSource.GetDefaultView(_warrantyTypes);
                    cv.CurrentChanged -= warrantyTypes_CurrentChanged;
                    cv.CurrentChanged += warrantyTypes_CurrentChanged;
                }
                return _warrantyTypes;
            }
            set
            {
                if (_warrantyTypes == value)
                {
                    return;
                }

                _warrantyTypes = value;

                NotifyPropertyChanged(_warrantyTypesEventArgs);
            }
        }

        private void warrantyTypes_CurrentChanged(object sender, EventArgs e)
        {
            var sv = (ListCollectionView)sender;

            if (sv.CurrentItem != null)
            {
                CurrentAsset.WarrantyTypeID = ((DOLookupExternal)sv.CurrentItem).LookupID;
            }
        }

        public static readonly PropertyChangedEventArgs _warrantyTypesEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.WarrantyTypes);

        #region WarrantyTypeName

        public DataWrapper<string> WarrantyTypeName
        {
            get
            {
                return _warrantyTypeName;
            }
            private set
            {
                if (_warrantyTypeName == value)
                {
                    return;
                }

                _warrantyTypeName = value;

                NotifyPropertyChanged(_warrantyTypeNameChangeArgs);

                _warrantyTypeName.PropertyChanged += _warrantyTypeName_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts to any property change of the wrapper while its text is non-blank. An unknown
        /// warranty type is created after an information message and then selected, which stores
        /// its ID through warrantyTypes_CurrentChanged.
        /// </summary>
        private void _warrantyTypeName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_warrantyTypeName.DataValue))
            {
                var warrType = WarrantyTypes.FirstOrDefault(x => x.Description == _warrantyTypeName.DataValue);

                if (warrType == null)
                {
                    _messageBoxService.ShowInformation("The entered warranty type was not found." + Environment.NewLine + "'" + _warrantyTypeName.DataValue + "' will be created now.");
                    var warrTypeNew = CurrentClientHelper.ClientLookup.SaveLookupExternalNew(_warrantyTypeName.DataValue, LookupExternal.Warranty);
                    WarrantyTypes.Add(warrTypeNew);
                    var cv = CollectionViewSource.GetDefaultView(_warrantyTypes);
                    cv.MoveCurrentTo(warrTypeNew);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _warrantyTypeNameChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.WarrantyTypeName);

        #endregion WarrantyTypeName

        #endregion WarrantyTypes

        #region WarrantyExpiry

        public DataWrapper<DateTime> WarrantyExpiry
        {
            get
            {
                return _warrantyExpiry;
            }
            private set
            {
                if (_warrantyExpiry == value)
                {
                    return;
                }

                _warrantyExpiry = value;

                NotifyPropertyChanged(_warrantyExpiryChangeArgs);
            }
        }

        /// <summary>
        /// Expiry is the purchase date moved on by the warranty term count and unit stored on the
        /// asset. It is recalculated only when one of those two term properties changes, not when
        /// the purchase date changes.
        /// </summary>
        private void GetWarrantyExpiryDate()
        {
            if (CurrentAsset != null)
            {
                _warrantyExpiry.DataValue = GlobalFunctions.CalculateNextDate(_purchaseDate.DataValue, CurrentAsset.WarrantyTermFreq, CurrentAsset.WarrantyTermType);
            }
        }

        private static readonly PropertyChangedEventArgs _warrantyExpiryChangeArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.WarrantyExpiry);

        #endregion WarrantyExpiry

        #region WarrantyTermFreq

        /// <summary>
        /// Reads and writes CurrentAsset directly, so a loaded asset is required; a change
        /// recomputes the expiry date.
        /// </summary>
        public int WarrantyTermFreq
        {
            get
            {
                return CurrentAsset.WarrantyTermFreq;
            }
            set
            {
                if (CurrentAsset.WarrantyTermFreq != value)
                {
                    CurrentAsset.WarrantyTermFreq = value;

                    NotifyPropertyChanged(_warrantyTermFreqEventArgs);

                    GetWarrantyExpiryDate();
                }
            }
        }

        public static readonly PropertyChangedEventArgs _warrantyTermFreqEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.WarrantyTermFreq);

        #endregion WarrantyTermFreq

        #region WarrantyTermType

        /// <summary>
        /// Same pattern as WarrantyTermFreq, for the unit of the warranty term.
        /// </summary>
        public AssetFinanceFreqType WarrantyTermType
        {
            get
            {
                return CurrentAsset.WarrantyTermType;
            }
            set
            {
                if (CurrentAsset.WarrantyTermType != value)
                {
                    CurrentAsset.WarrantyTermType = value;

                    NotifyPropertyChanged(_warrantyTermTypeEventArgs);

                    GetWarrantyExpiryDate();
                }
            }
        }

        public static readonly PropertyChangedEventArgs _warrantyTermTypeEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.WarrantyTermType);

        #endregion WarrantyTermType

        #region CanAdjustValue

        public bool CanAdjustValue
        {
            get
            {
                // True only for a loaded asset outside Add mode that has had no financial year
                // rollover and has no sold date, an unsold asset having SoldDate at or below the
                // minimum date. It is worked out on each read and raises no change notification of
                // its own.
                if (CurrentAsset != null && CurrentViewMode != ViewMode.Add && !CurrentAsset.HasFinYearRollover && CurrentAsset.SoldDate <= GlobalConstants.MinimumDate)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion CanAdjustValue

        #region DefaultSelectedTabIndex

        public int DefaultSelectedTabIndex
        {
            get
            {
                int tabIndex;
                // In Enquire mode the user's saved preference wins and the stored field is
                // ignored; in Add and Edit mode the last value set here is used. The setter only
                // changes the field, so in Enquire mode it has no visible effect.
                if (CurrentViewMode == ViewMode.Enquire)
                {
                    tabIndex = CurrentUserSession.UserPreferenceContext.FixedAsset_DefaultSelectedTabEnquiry;
                }
                else
                {
                    tabIndex = _defaultSelectedTabIndex;
                }
                return tabIndex;
            }
            set
            {
                if (_defaultSelectedTabIndex == value)
                {
                    return;
                }

                _defaultSelectedTabIndex = value;

                NotifyPropertyChanged(_defaultSelectedTabIndexEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _defaultSelectedTabIndexEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.DefaultSelectedTabIndex);

        #endregion DefaultSelectedTabIndex

        #region RecalculateDepn

        public bool RecalculateDepn
        {
            get
            {
                return _recalcateDepn;
            }
            set
            {
                if (_recalcateDepn == value)
                {
                    return;
                }

                _recalcateDepn = value;
                NotifyPropertyChanged(_recalcateDepnEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _recalcateDepnEventArgs = ObservableHelper.CreateArgs<AddEditFixedAssetViewModel>(x => x.RecalculateDepn);

        #endregion RecalculateDepn

        #endregion Model

        #region Helper functions for new entities

        /// <summary>
        /// A weak event, so holding a subscriber's handler here does not keep that subscriber
        /// alive.
        /// </summary>
        readonly WeakEvent<EventHandler<DataObjectEventArgs>> _fixedAssetTypeAddedEvent = new WeakEvent<EventHandler<DataObjectEventArgs>>();

        /// <summary>
        /// Unsubscribes itself before acting, so only the first type added after the setup command
        /// is used. Setting AssetTypeID to the new ID satisfies the asset type rule.
        /// </summary>
        private void FixedAssetTypeAddedHandler(object sender, DataObjectEventArgs e)
        {
            FixedAssetTypeAdded -= FixedAssetTypeAddedHandler;
            AssetTypeID.DataValue = (e.DataObject as DOFixedAssetType).FixedAssetTypeID;
        }

        public event EventHandler<DataObjectEventArgs> FixedAssetTypeAdded
        {
            add
            {
                _fixedAssetTypeAddedEvent.Add(value);
            }
            remove
            {
                _fixedAssetTypeAddedEvent.Remove(value);
            }
        }

        readonly WeakEvent<EventHandler<DataObjectEventArgs>> _fixedAssetLocationAddedEvent = new WeakEvent<EventHandler<DataObjectEventArgs>>();

        /// <summary>
        /// Works like the type handler, for the first location added after the location setup
        /// command.
        /// </summary>
        private void FixedAssetLocationAddedHandler(object sender, DataObjectEventArgs e)
        {
            FixedAssetLocationAdded -= FixedAssetLocationAddedHandler;
            AssetLocationID.DataValue = (e.DataObject as DOFixedAssetLocation).FixedAssetLocationID;
        }

        public event EventHandler<DataObjectEventArgs> FixedAssetLocationAdded
        {
            add
            {
                _fixedAssetLocationAddedEvent.Add(value);
            }
            remove
            {
                _fixedAssetLocationAddedEvent.Remove(value);
            }
        }

        /// <summary>
        /// Handles every FixedAsset.RecalculateBookValueMessage and ignores its bool. Recalculates
        /// the book value for the selected depreciation, and does nothing before an asset is loaded
        /// or while no depreciation is selected.
        /// </summary>
        [MediatorMessageSink("FixedAsset.RecalculateBookValueMessage")]
        void RecalculateBookValueMessageSink(bool dummy)
        {
            if (_assetDepreciationCollectionView != null)
            {
                if (_assetDepreciationCollectionView.CurrentItem != null)
                {
                    GetBookValue((DOAssetDepreciation)_assetDepreciationCollectionView.CurrentItem);
                }
            }
        }

        [MediatorMessageSink("FixedAsset.LocationsAddedMessage")]
        void FixedAssetLocationsAddedMessageSink(DOFixedAssetLocation location)
        {
            // Clears the locations so the next read reloads them, now including the new one. It
            // then raises FixedAssetLocationAdded, which reaches a handler only if the location
            // setup command ran and no location has been added since.
            AssetLocations = null;
            _fixedAssetLocationAddedEvent.Raise(this, new DataObjectEventArgs(location));
        }

        [MediatorMessageSink("FixedAsset.TypesChangedMessage")]
        void FixedAssetTypesChangedMessageSink(DOFixedAssetType type)
        {
            // Clears the types so the next read reloads them, then raises FixedAssetTypeAdded so a
            // waiting handler can select the new type.
            AssetTypes = null;
            _fixedAssetTypeAddedEvent.Raise(this, new DataObjectEventArgs(type));
        }

        [MediatorMessageSink("Staff.DepartmentsChangedMessage")]
        void DepartmentsChangedMessageSink(bool dummy)
        {
            Departments = null;
        }

        [MediatorMessageSink("FixedAsset.EditingMessage")]
        private void EditingFixedAssetMessageSink(bool isEditing)
        {
            // Receives the flag broadcast on entering Edit (true) and on disposal while in Edit
            // (false).
            CanEditAsset = !isEditing;
        }

        #endregion Helper functions for new entities

        #region Private Functions

        /// <summary>
        /// Function to convert the data model to the view model
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            // The four recalculating handlers are detached first, so writing the stored values
            // neither derives GST figures nor broadcasts messages; each is attached again once its
            // values are in place. RecalculateDepn is reset, so a Yes given for the previously
            // loaded asset does not carry over.
            _purchaseDate.PropertyChanged -= _purchaseDate_PropertyChanged;
            _purchaseValIncGST.PropertyChanged -= _purchaseValIncGST_PropertyChanged;
            _purchaseValue.PropertyChanged -= _purchaseValue_PropertyChanged;
            _gstExempt.PropertyChanged -= _gstExempt_PropertyChanged;
            RecalculateDepn = false;

            if (CurrentAsset != null)
            {
                AssetCode.DataValue = CurrentAsset.AssetCode;
                AssetLocationID.DataValue = CurrentAsset.AssetLocationID;
                AssetTypeID.DataValue = CurrentAsset.AssetTypeID;

                PurchaseDate.DataValue = CurrentAsset.PurchaseDate;
                // The purchase date handler is attached before the depreciation view models are
                // rebuilt; those view models receive the date directly when they are created
                // below.
                _purchaseDate.PropertyChanged += _purchaseDate_PropertyChanged;

                Department.DataValue = CurrentAsset.DepartmentID;
                var group = AssetGroups.FirstOrDefault(x => x.FixedAssetGroupID == _currentAsset.GroupID);
                if (group != null)
                {
                    GroupName.DataValue = group.GroupName;
                }
                Description.DataValue = CurrentAsset.Description;
                SoldDate.DataValue = CurrentAsset.SoldDate;
                SerialNumber.DataValue = CurrentAsset.SerialNumber;
                Barcode.DataValue = CurrentAsset.Barcode;
                Quantity.DataValue = CurrentAsset.Quantity;

                // Reading FinanceCompanies here creates that list on the first load. Company names
                // are written only when an entry with the stored ID exists.
                var finCompany = FinanceCompanies.FirstOrDefault(x => x.LookupID == CurrentAsset.FinanceCompanyID);
                if (finCompany != null)
                {
                    FinanceCompanyName.DataValue = finCompany.Description;
                }

                var insTypeComp = InsuranceCompanies.FirstOrDefault(x => x.LookupID == CurrentAsset.InsuranceCompanyID);
                if (insTypeComp != null)
                {
                    InsuranceCompanyName.DataValue = insTypeComp.Description;
                }
                // Loaded while the exemption handler is detached, so the stored flag does not
                // trigger a purchase value calculation.
                GSTExempt.DataValue = CurrentAsset.GSTexempt;
                FinanceDeposit.DataValue = CurrentAsset.FinanceDeposit;
                FinLastPaymentDate.DataValue = CurrentAsset.LastPaymentDate;
                InsPolicyNum.DataValue = CurrentAsset.InsurancePolicyNumber;
                // ServiceLast and ServiceFrequency carry the next-service handler, which stays
                // attached during loading. Whenever they report a change, ServiceNext can be
                // recalculated, and ServiceNext is loaded between the two of them.
                ServiceLast.DataValue = CurrentAsset.ServiceLast;
                ServiceNext.DataValue = CurrentAsset.ServiceNext;
                ServiceFrequency.DataValue = CurrentAsset.ServiceFrequency;
                WarrantyExpiry.DataValue = CurrentAsset.WarrantyExpiry;

                if (CurrentAsset.AssetGroup != null)
                {
                    // Replaces the asset's group object with the matching instance from
                    // AssetGroups, so both refer to the same object; with no match the group
                    // becomes null.
                    CurrentAsset.AssetGroup = AssetGroups.FirstOrDefault(x => x.FixedAssetGroupID == CurrentAsset.AssetGroup.FixedAssetGroupID);
                }

                DepreciationVMs.Clear();
                // Ordering by IsSystem == false puts system depreciations first, since false sorts
                // before true; OrderBy keeps the stored order within each group. Only active
                // depreciations get a view model, created with the current mode and purchase date.
                foreach (DOAssetDepreciation assetDep in CurrentAsset.AssetDepreciations.OrderBy(x => (x.Depreciation.IsSystem) == false))
                {
                    if (assetDep.IsActive)
                    {
                        var depVM = new AssetDepreciationViewModel();
                        depVM.CurrentViewMode = _currentViewMode;
                        depVM.CurrentDepreciation = assetDep;
                        depVM.CurrentAsset = CurrentAsset;
                        depVM.PurchaseDate = _purchaseDate.DataValue;
                        DepreciationVMs.Add(depVM);
                    }
                }

                // Written while the purchase value handlers are still detached, so loading it
                // neither clears GST exemption nor derives the inclusive value.
                PurchaseValue.DataValue = CurrentAsset.PurchaseValue;

                _purchaseValIncGST.PropertyChanged += _purchaseValIncGST_PropertyChanged;
                _purchaseValue.PropertyChanged += _purchaseValue_PropertyChanged;
                _gstExempt.PropertyChanged += _gstExempt_PropertyChanged;

                // The child view models receive new collections built from the asset's lists, and
                // the transactions view receives the asset itself.
                NotesVM.Notes = new ObservableCollection<DONoteValue>(_currentAsset.Notes);
                ImagesVM.Thumbnails = new ObservableCollectionWrapper<DOResource>(_currentAsset.Thumbnails);
                DocumentsVM.Documents = new ObservableCollectionWrapper<DOResource>(_currentAsset.Documents);
                TransactionsVM.CurrentAsset = _currentAsset;

                // Custom fields are reloaded here only when they were already loaded for a
                // different asset with the same type ID; an EntityID of 0 means they have not been
                // loaded yet. Other cases are left to the CurrentAssetType setter, which also sets
                // EntityID.
                if (CustomFieldVM.EntityID != 0 &&
                    CustomFieldVM.EntityID != CurrentAsset.AssetID &&
                    CustomFieldVM.AssetTypeID == AssetTypeID.DataValue)
                {
                    CustomFieldVM.EntityID = CurrentAsset.AssetID;
                    CustomFieldVM.GetCustomFields();
                }

                //if duplicated we need to set the initial purchase value which is not set by the binding above
                if (CurrentAsset.IsDuplicate)
                {
                    PurchaseValue.DataValue = CurrentAsset.PurchaseValue;
                }

                Console.WriteLine(CustomFieldVM.EntityID.ToString());
            }
        }

        /// <summary>
        /// Function to convert the view model to the data model
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            // Copies the wrappers back into CurrentAsset. The IDs chosen from lookup lists
            // (finance and insurance companies, insurance and warranty types, assigned staff,
            // group) and the service and warranty term settings are already written into the model
            // by their handlers and setters, so they are not copied here.
            CurrentAsset.AssetCode = AssetCode.DataValue;
            CurrentAsset.AssetLocationID = AssetLocationID.DataValue;
            CurrentAsset.AssetTypeID = AssetTypeID.DataValue;
            CurrentAsset.GroupName = GroupName.DataValue;
            CurrentAsset.Description = Description.DataValue;
            CurrentAsset.PurchaseDate = PurchaseDate.DataValue;
            CurrentAsset.SerialNumber = SerialNumber.DataValue;
            CurrentAsset.Barcode = Barcode.DataValue;
            // Convert.ToInt32 rounds to the nearest whole number, with ties going to the even one:
            // 2.4 becomes 2, 2.5 becomes 2 and 3.5 becomes 4. A quantity of 0.4 passes the
            // quantity rule but is stored as 0.
            CurrentAsset.Quantity = Convert.ToInt32(Quantity.DataValue);
            CurrentAsset.PurchaseValue = PurchaseValue.DataValue;
            CurrentAsset.GSTexempt = GSTExempt.DataValue;

            CurrentAsset.FinanceDeposit = FinanceDeposit.DataValue;
            CurrentAsset.LastPaymentDate = FinLastPaymentDate.DataValue;

            CurrentAsset.InsurancePolicyNumber = InsPolicyNum.DataValue;
            CurrentAsset.ServiceLast = ServiceLast.DataValue;
            CurrentAsset.ServiceNext = ServiceNext.DataValue;
            CurrentAsset.ServiceFrequency = ServiceFrequency.DataValue;
            CurrentAsset.WarrantyExpiry = WarrantyExpiry.DataValue;

            // Reading Department goes through its getter, so a 0 is replaced by the first
            // department before it is stored.
            CurrentAsset.DepartmentID = Department.DataValue;

            CurrentAsset.Notes = NotesVM.Notes;

            // Custom fields are copied only once they have been loaded; otherwise the asset keeps
            // its existing list.
            if (CustomFieldVM.CustomFields != null)
            {
                CurrentAsset.CustomFields = CustomFieldVM.CustomFields.ToList();
            }
        }

        /// <summary>
        /// Calculates the assets book value that will be set before confiming the asset
        /// </summary>
        /// <param name="assetDep"></param>
        private DOFixedAssetBookValue CalculateUnconfirmedBookValue(DOAssetDepreciation assetDep)
        {
            // Example: with a purchase value of 1000 and accumulated depreciation of 200, a
            // purchase date before System_FinancialYear gives an opening year value of 800, while
            // a later date puts the 1000 into PlusPurchases instead. The current year depreciation
            // comes from the depreciation itself. The book value derived by DOFixedAssetBookValue
            // is written back into the depreciation and also returned.
            var bookValue = new DOFixedAssetBookValue();
            //FA calculate unconfirmed book value
            bookValue.OriginalPurchaseValue = PurchaseValue.DataValue;
            //Get accum dep only for the current selected depreciation type
            bookValue.AccumDep = assetDep.AccumulatedDepreciation;

            // Only a date strictly earlier than System_FinancialYear counts as a purchase from an
            // earlier year here.
            if (_purchaseDate.DataValue < CurrentApplicationSettingContext.System_FinancialYear)
            {
                bookValue.OpeningYearValue = bookValue.OriginalPurchaseValue - bookValue.AccumDep;
            }
            else
            {
                bookValue.PlusPurchases = bookValue.OriginalPurchaseValue;
            }

            bookValue.CurrentYearDepn = assetDep.CurrentYearDepreciation;
            assetDep.CurrentBookValue = bookValue.CurrentBookValue;

            return bookValue;
        }

        /// <summary>
        /// Calculates the assets purchase values
        /// </summary>
        /// <param name="gstExempt"></param>
        /// <param name="valueIncGST"></param>
        /// <param name="valueExcGST"></param>
        /// <param name="exc"></param>
        private void CalculateAssetPurchaseValue(bool gstExempt, double valueIncGST, double valueExcGST, bool exc)
        {
            // When exc is false, the GST-inclusive value is the source: the ex-GST value is
            // derived with the tax rate for the purchase date and the default country, or copied
            // unchanged when the asset is exempt. When exc is true, the inclusive value is derived
            // from the ex-GST value, and the exemption flag is not consulted. A source of 0 or
            // less forces the other value to 0.
            if (!exc)
            {
                if (valueIncGST > 0)
                {
                    if (!gstExempt)
                    {
                        valueExcGST = GlobalFunctions.CalculateTaxInclusivePurchase(valueIncGST, CurrentClientHelper.ClientAdmin.GetCurrentTaxRate(PurchaseDate.DataValue, CurrentClientHelper.ClientSecurity.GetDefaultCountry()));
                    }
                    else
                    {
                        valueExcGST = valueIncGST;
                    }
                }
            }
            else
            {
                if (valueExcGST > 0)
                {
                    valueIncGST = GlobalFunctions.CalculateOriginalPurchase(valueExcGST, CurrentClientHelper.ClientAdmin.GetCurrentTaxRate(PurchaseDate.DataValue, CurrentClientHelper.ClientSecurity.GetDefaultCountry()));
                }
            }

            if (!exc && valueIncGST <= 0)
            {
                valueExcGST = 0;
            }

            if (exc && valueExcGST <= 0)
            {
                valueIncGST = 0;
            }

            // The unrounded result is compared with the wrapper and the rounded result is written.
            // A result of 90.909 against a stored 90.91 therefore still leads to a write of 90.91.
            if (_purchaseValIncGST.DataValue != valueIncGST)
            {
                _purchaseValIncGST.DataValue = Math.Round(valueIncGST, 2);
            }

            if (_purchaseValue.DataValue != valueExcGST)
            {
                // Writing 0 first makes the following write a change from 0, even when the rounded
                // value equals what the wrapper held before.
                _purchaseValue.DataValue = 0;
                _purchaseValue.DataValue = Math.Round(valueExcGST, 2);
            }
        }

        private bool ValidateForm()
        {
            // Broken rules are reported together and end validation at once. After that, each
            // business check runs in turn and may show its own message or question, so one save
            // can bring several dialogs; any No answer or failed check makes the result false. The
            // checks read the model, so ConvertViewModelToDataModel must run first.
            var noErrors = true;

            var invBr = new StringBuilder("The following problems must be fixed before saving:").AppendLine().AppendLine();

            if (!IsValid)
            {
                // Broken rules of the depreciation view models are listed before those of this
                // form's wrappers.
                foreach (AssetDepreciationViewModel depVM in DepreciationVMs)
                {
                    if (!depVM.IsValid)
                    {
                        foreach (Rule item in depVM.GetBrokenRules())
                        {
                            invBr.AppendLine(item.Description);
                        }
                    }
                }

                foreach (DataWrapperBase dataWrapper in _cachedListOfDataWrappers)
                {
                    if (!dataWrapper.IsValid)
                    {
                        foreach (Rule item in dataWrapper.GetBrokenRules())
                        {
                            invBr.AppendLine(item.Description);
                        }
                    }
                }

                _messageBoxService.ShowInformation(invBr.ToString());

                return false;
            }

            // Asked only for new assets; a Yes is remembered in ZeroPurchaseValue.
            if (!ZeroPurchaseValue &&
                CurrentAsset.PurchaseValue == 0 &&
                CurrentViewMode == ViewMode.Add)
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to create this Asset without a purchase value?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    ZeroPurchaseValue = true;
                }
                else
                {
                    noErrors = false;
                }
            }

            // For a new asset dated on or before System_FinancialYear, any active depreciation
            // with zero accumulated depreciation triggers a single question that covers all of
            // them.
            if (CurrentAsset.PurchaseDate <= CurrentApplicationSettingContext.System_FinancialYear && CurrentViewMode == ViewMode.Add)
            {
                var hadZeroAccumDep = false;
                foreach (DOAssetDepreciation assetDep in CurrentAsset.AssetDepreciations)
                {
                    if (assetDep.IsActive && assetDep.AccumulatedDepreciation == 0)
                    {
                        hadZeroAccumDep = true;
                    }
                }

                if (hadZeroAccumDep && _messageBoxService.ShowYesNo(
                    "Accumulated Depreciation has not been entered on some Depreciation Groups." +
                    Environment.NewLine +
                    Environment.NewLine +
                    "Do you wish to continue?" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "Note: Once Yes has been selected, Accumulated Depreciation cannot be changed.",
                    CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    noErrors = false;
                }
            }

            // A quantity above 1 cannot be saved into the group named exactly "Unassigned".
            if (CurrentAsset.Quantity > 1 && GroupName.DataValue == "Unassigned")
            {
                _messageBoxService.ShowInformation("Please select or create another Asset Group." + Environment.NewLine + "When adding multiple Assets, they can not be entered against the 'Unassigned' group.");
                noErrors = false;
            }

            // The barcode is trimmed in the model and compared with every asset returned by a full
            // search. A match on a different asset code blocks the save, and only the first clash
            // is reported. Each save attempt with a barcode therefore runs one full asset search.
            if (!string.IsNullOrWhiteSpace(CurrentAsset.Barcode))
            {
                CurrentAsset.Barcode = CurrentAsset.Barcode.Trim();
                var assetFullList = CurrentClientHelper.ClientFixedAsset.SearchFixedAssets(FixedAssetGridViewDef.All, true, true, true);
                foreach (var asset in assetFullList)
                {
                    if (asset.Barcode == CurrentAsset.Barcode && asset.AssetCode != CurrentAsset.AssetCode)
                    {
                        _messageBoxService.ShowInformation("The barcode is already assigned to: (" + asset.AssetCode + ") " + asset.Description);
                        noErrors = false;
                        break;
                    }
                }
            }
            // For an existing asset, and only if every earlier check passed, each active
            // depreciation whose rate or type differs from the copy taken at load raises a
            // question. Yes sets RecalculateDepn, which stops further questions in this loop and
            // is passed to the server save.
            if (CurrentAsset.AssetID != 0)
            {
                // make sure we ask only once per valid close on save!
                if (noErrors)
                {
                    foreach (var assetDep in _currentAsset.AssetDepreciations)
                    {
                        //need to check in here if the depn type if changed and ask  if they want to change it, due to recalulc of the year depn.
                        if (assetDep.Depreciation.IsActive && !RecalculateDepn)
                        {
                            // Matched by AssetDepreciationID; a depreciation with no counterpart
                            // in the copy is not compared.
                            var original = _originalAsset.AssetDepreciations.FirstOrDefault(x => x.AssetDepreciationID == assetDep.AssetDepreciationID);
                            if (original != null)
                            {
                                if (original.DepreciationRate != assetDep.DepreciationRate ||
                                    original.DepreciationType != assetDep.DepreciationType)
                                {
                                    if (_messageBoxService.ShowYesNo("The Depreciation Rate or Type has been modified." + Environment.NewLine + "All current year depreciation will be reversed for this Asset and recalculated." + Environment.NewLine + "Would you like to continue?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                                    {
                                        RecalculateDepn = true;
                                    }
                                    else
                                    {
                                        noErrors = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return noErrors;
        }

        #region Set Display Name Function

        /// <summary>
        /// Sets the displayname depending on what is chosen in the settings
        /// </summary>
        /// <param name="viewMode"></param>
        private void SetDisplayName(string viewMode)
        {
            // With asset code A1 in Edit mode, the AssetCode setting gives "A1 - Edit Fixed
            // Asset". Any other preference value leaves DisplayName unchanged.
            switch (CurrentUserSession.UserPreferenceContext.FixedAsset_TabHeaderDisplayType)
            {
                case FixedAssetDisplayType.AssetCode:
                    DisplayName = AssetCode.DataValue + " - " + viewMode + " Fixed Asset";
                    break;

                case FixedAssetDisplayType.Description:
                    DisplayName = Description.DataValue + " - " + viewMode + " Fixed Asset";
                    break;

                case FixedAssetDisplayType.AssetCodeDescription:
                    DisplayName = AssetCode.DataValue + " - " + Description.DataValue + " - " + viewMode + " Fixed Asset";
                    break;
            }
        }

        #endregion Set Display Name Function

        #region MoveSelectEntity Function

        /// <summary>
        /// Moves the selected entity to the next/previous/first/last value of the search results list
        /// </summary>
        private void MoveSelectEntity(EntityNavigation direction)
        {
            // In Enquire mode the search results cursor moves and the asset at the new position is
            // loaded. In Add or Edit mode the current asset is first saved without closing; only
            // after a successful save does the cursor move, skipping assets whose lock cannot be
            // taken.
            DOFixedAssetResult asset;

            if (CurrentViewMode == ViewMode.Enquire)
            {
                // The search view is the main window's current workspace, which the navigation
                // CanExecute checks already require.
                var vm = MainVM.WorkspacesCV.CurrentItem as SearchFixedAssetViewModel;
                CommonFunctions.MoveEntity(direction, vm.CollectionViewAssets);

                asset = vm.CollectionViewAssets.CurrentItem as DOFixedAssetResult;
                // The cursor's item must be a DOFixedAssetResult; the full asset is fetched by its
                // code.
                CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(asset.AssetCode);
            }
            else
            {
                if (CanExecuteSaveCommand)
                {
                    if (SaveAsset(false))
                    {
                        var vm = (MainVM.WorkspacesCV.CurrentItem as SearchFixedAssetViewModel);
                        var originalAsset = vm.CollectionViewAssets.CurrentItem as DOFixedAssetResult;
                        do
                        {
                            CommonFunctions.MoveEntity(direction, vm.CollectionViewAssets);
                            // After the first step, First becomes Next and Last becomes Previous,
                            // so the search continues past a locked first or last asset. Example:
                            // First, with the first two results locked, lands on result 1, fails,
                            // steps to result 2, fails, then steps to result 3 and stops there if
                            // its lock is granted.
                            direction = direction == EntityNavigation.First ? EntityNavigation.Next : direction == EntityNavigation.Last ? EntityNavigation.Previous : direction;
                            asset = vm.CollectionViewAssets.CurrentItem as DOFixedAssetResult;
                        } while (originalAsset != asset && !CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, asset.AssetCode, true, true));

                        // The lock is requested once more before loading. If that request fails,
                        // the cursor goes back to the starting asset and the view returns to
                        // Enquire.
                        if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, asset.AssetCode, true, true))
                        {
                            // Broadcast again so every instance keeps its Edit command disabled
                            // while this asset is being edited.
                            Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", true);
                            CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(asset.AssetCode);
                        }
                        else
                        {
                            _messageBoxService.ShowInformation("All Assets were locked and could not be edited.");
                            vm.CollectionViewAssets.MoveCurrentTo(originalAsset);
                            CurrentViewMode = ViewMode.Enquire;
                        }
                    }
                }
            }
        }

        #endregion MoveSelectEntity Function
        /// <summary>
        /// Valid only when the base rules, every depreciation view model and every cached wrapper
        /// are valid; every depreciation view model is checked, even after one has failed.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                var isAssetValid = true;

                foreach (AssetDepreciationViewModel assetDepVm in DepreciationVMs)
                {
                    if (!assetDepVm.IsValid)
                    {
                        isAssetValid = false;
                    }
                }

                return base.IsValid && isAssetValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }
        #endregion Private Functions

        #region Disposal

        /// <summary>
        /// Only a view still in Edit mode holds a lock at disposal. Disposal broadcasts that
        /// editing has ended, which turns CanEditAsset back on in every instance, then releases the
        /// lock and logs any failure to release it.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (CurrentViewMode == ViewMode.Edit)
            {
                Mediator.Instance.NotifyColleagues("FixedAsset.EditingMessage", false);
                try
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, CurrentUserSession.User.UserID);
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                }
            }
        }

        #endregion Disposal
    }
}
