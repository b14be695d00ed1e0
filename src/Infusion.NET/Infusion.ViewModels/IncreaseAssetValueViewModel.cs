/*
 * Drives a form that raises the recorded value of one fixed asset. Choosing an asset in the lookup
 * sets EntityResult, which sets EntityCode, which fetches the asset and assigns CurrentAsset. That
 * setter takes a record lock, and it switches the cached input wrappers to edit mode only when the
 * lock is granted. IncreaseValueCommand is enabled only while an asset is held and every date and
 * value rule passes. Running it sends the increase, releases the lock and clears the form, and
 * unloading the view releases any lock still held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using System.Windows.Threading;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using Infusion.ViewModels.Helpers;
using System.Windows.Controls;
using System.Windows;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.BusinessUtilities;

namespace Infusion.ViewModels
{
    [ExportViewModel("IncreaseAssetValueViewModel")]
    public class IncreaseAssetValueViewModel : InfValidatingViewModelBase
    {
        /// <summary>
        /// Holds the DataWrapper properties collected in the constructor, so SetMode and AllValid
        /// can act on the date and value fields together.
        /// </summary>
        IEnumerable<Cinch.DataWrapperBase> _cachedListOfDataWrappers;

        #region Constructor
        public IncreaseAssetValueViewModel()
        {
            DisplayName = "Increase Asset Value";

            IsFloat = true;

            //Setup the IncreaseValue command.
            IncreaseValueCommand = new SimpleCommand<object, object>(
                x => CanExecuteIncreaseValueCommand,
                x => ExecuteIncreaseValueCommand());

            // Both wrappers must exist before the wrapper properties are collected below, or the
            // cached list would miss them.
            DateOfPurchase = new DataWrapper<DateTime>(this, _dateOfPurchaseChangeArgs);
            Value = new DataWrapper<double>(this, _valueChangeArgs);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<IncreaseAssetValueViewModel>(this);

            #region Setup validation
            // The static field is assigned here because its delegate reads members of this
            // instance. A rule's delegate returns true when the value breaks it. This rule is
            // broken for an editable, non-empty date outside the financial year: with year start
            // S, only S <= date < S plus one year passes.
            _dateOfPurchaseFinYearRule = new SimpleRule("DataValue",
                "Date of purchase must be within the current Financial Year.",
                domainObject =>
                {
                    var dr = domainObject as DataWrapper<DateTime>;

                    return dr.IsEditable &&
                        !_dateOfPurchaseEmptyRule.ValidateRule(dr) &&
                        (dr.DataValue < CurrentApplicationSettingContext.System_FinancialYear |
                        dr.DataValue >= CurrentApplicationSettingContext.System_FinancialYear.AddYears(1));
                });

            // This rule is checked only when the date is editable, non-empty and inside the
            // financial year, and an asset is loaded, so the user sees one date message at a time.
            // Comparing the Date parts lets a date on the original purchase day pass, while any
            // earlier day fails.
            _dateOfPurchasePurchaseRule = new SimpleRule("DataValue",
                "Date of purchase must not be prior to original purchase date.",
                domainObject =>
                {
                    var dr = domainObject as DataWrapper<DateTime>;

                    if (dr.IsEditable &&
                        !_dateOfPurchaseEmptyRule.ValidateRule(dr) &&
                        CurrentAsset != null &&
                        !_dateOfPurchaseFinYearRule.ValidateRule(dr))
                    {
                        return ( dr.DataValue.Date < CurrentAsset.PurchaseDate.Date);
                    }

                    return false;
                });

            DateOfPurchase.AddRule(_dateOfPurchaseEmptyRule);
            DateOfPurchase.AddRule(_dateOfPurchaseFinYearRule);
            DateOfPurchase.AddRule(_dateOfPurchasePurchaseRule);
            Value.AddRule(_valueZeroRule);
            #endregion

            // The fields start read-only and switch to edit mode only when CurrentAsset obtains a
            // lock.
            DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);

            // MinimumDate is what the empty rule treats as no date, so a fresh form starts with
            // that rule broken and the command disabled.
            DateOfPurchase.DataValue = GlobalConstants.MinimumDate;

            // Unloading the view runs OnWindowClose, which releases any lock the form still holds.
            _viewAwareStatusService.ViewUnloaded += new Action(_viewAwareStatusService_ViewUnloaded);
        }

        void _viewAwareStatusService_ViewUnloaded()
        {
            OnWindowClose();
        }
        #endregion

        #region Rules
        static SimpleRule _dateOfPurchaseFinYearRule = null;
        /// <summary>
        /// Broken while the date still equals MinimumDate, the form's marker for no date entered.
        /// </summary>
        static SimpleRule _dateOfPurchaseEmptyRule = new SimpleRule("DataValue",
            "Date of purchase cannot be empty.",
            domainObject =>
            {
                var dr = (DataWrapper<DateTime>)domainObject;

                return dr.DataValue == GlobalConstants.MinimumDate;
            });
        static SimpleRule _dateOfPurchasePurchaseRule = null;
        /// <summary>
        /// Broken for zero or negative amounts, so an increase must be strictly positive.
        /// </summary>
        static SimpleRule _valueZeroRule = new SimpleRule("DataValue",
            "A purchase value greater than zero must be entered.",
            domainObject =>
            {
                var dr = (DataWrapper<double>)domainObject;

                return dr.DataValue <= 0d;
            });
        #endregion

        #region CurrentAsset
        DOFixedAsset _fixedAsset;
        public static readonly PropertyChangedEventArgs _fixedAssetEventArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.CurrentAsset);

        /// <summary>
        /// Assigning an asset swaps record locks: the lock on the previous asset is released first,
        /// then a lock is requested for the new one.
        /// </summary>
        public DOFixedAsset CurrentAsset
        {
            get { return _fixedAsset; }
            set
            {
                if (_fixedAsset == value)
                    return;

                if (_fixedAsset != null)
                    CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOFixedAsset).FullName, _fixedAsset.AssetCode);

                _fixedAsset = value;

                //Try to get a lock on the current record.
                if (_fixedAsset != null)
                {
                    bool isLocked = false;
                    // A RecordLockException is not rethrown. It is broadcast on the mediator as
                    // Common.RecordLocked, and isLocked stays false.
                    try
                    {
                        isLocked = CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, _fixedAsset.AssetCode, false, true);
                    }
                    catch (RecordLockException lockException)
                    {
                        Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked",
                            new DORecordLockInfo(lockException, RecordLockingType.FixedAsset));
                    }

                    if (isLocked)
                    {
                        DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.Edit);
                        // Focus is queued on the dispatcher rather than raised at once, so it runs
                        // after this setter and its change notification have finished.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            this.RaiseFocusEvent("Value");
                        }));
                    }
                    else
                    {
                        // Without a lock the asset is dropped, so the command stays disabled and
                        // the fields stay read-only. The change notification below still fires,
                        // with null.
                        _fixedAsset = null;
                        DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);
                    }
                }
                else
                    DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);

                NotifyPropertyChanged(_fixedAssetEventArgs);
            }
        }
        #endregion

        #region EntityResult
        object _entityResult;
        public static readonly PropertyChangedEventArgs _entityResultEventArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.EntityResult);
        /// <summary>
        /// Receives the lookup's selection. A non-null value is cast to DOFixedAsset, so any other
        /// type throws InvalidCastException. Its code is pushed into EntityCode, which loads and
        /// locks the asset.
        /// </summary>
        public object EntityResult
        {
            get { return _entityResult; }
            set
            {
                if (_entityResult == value)
                    return;
                _entityResult = value;

                if (_entityResult != null)
                    EntityCode = ((DOFixedAsset)_entityResult).AssetCode;
                else
                    EntityCode = string.Empty;


                NotifyPropertyChanged(_entityResultEventArgs);
            }
        }
        #endregion

        #region EntityType
        private LookupGridType _entityType = LookupGridType.FixedAsset;
        public static readonly PropertyChangedEventArgs _entityTypeEventArgs =
                                            ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.EntityType);

        public LookupGridType EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                if (_entityType == value)
                    return;

                _entityType = value;
                NotifyPropertyChanged(_entityTypeEventArgs);
            }
        }
        #endregion

        #region EntityCode
        string _entityCode;
        public static readonly PropertyChangedEventArgs _entityCodeEventArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.EntityCode);
        /// <summary>
        /// A blank or whitespace code clears the asset and makes the fields read-only. Any other
        /// code is looked up through the client, and the result goes to CurrentAsset, which tries
        /// to lock it.
        /// </summary>
        public string EntityCode
        {
            get { return _entityCode; }
            set
            {
                if (_entityCode == value)
                    return;
                _entityCode = value;

                if (string.IsNullOrWhiteSpace(_entityCode))
                {
                    CurrentAsset = null;
                    DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);
                }
                else
                    CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(_entityCode);

                NotifyPropertyChanged(_entityCodeEventArgs);
            }
        }
        #endregion

        #region Value
        DataWrapper<double> _value;

        static readonly PropertyChangedEventArgs _valueChangeArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.Value);
        public DataWrapper<double> Value
        {
            get { return _value; }
            private set
            {
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(_valueChangeArgs);
            }
        }
        #endregion

        #region DateOfPurchase
        DataWrapper<DateTime> _dateOfPurchase;

        static readonly PropertyChangedEventArgs _dateOfPurchaseChangeArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.DateOfPurchase);
        public DataWrapper<DateTime> DateOfPurchase
        {
            get { return _dateOfPurchase; }
            private set
            {
                if (_dateOfPurchase == value)
                    return;

                _dateOfPurchase = value;
                NotifyPropertyChanged(_dateOfPurchaseChangeArgs);
            }
        }
        #endregion

        #region Note
        string _note = string.Empty;
        public static readonly PropertyChangedEventArgs noteEventArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.Note);

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                if (_note == value)
                    return;

                _note = value;
                NotifyPropertyChanged(noteEventArgs);
            }
        }
        #endregion

        #region IsValid
        public static readonly PropertyChangedEventArgs _isValidEventArgs = ObservableHelper.CreateArgs<IncreaseAssetValueViewModel>(x => x.IsValid);
        /// <summary>
        /// Valid only when the base validation and every rule on the cached wrappers pass.
        /// </summary>
        public override bool IsValid
        {
            get { return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers); }
        }
        #endregion

        #region Commands

        #region IncreaseValueCommand
        public SimpleCommand<object, object> IncreaseValueCommand { get; private set; }

        bool CanExecuteIncreaseValueCommand
        {
            get
            {
                // Needs both a held asset and valid input. CurrentAsset is non-null only after a
                // lock was granted.
                return CurrentAsset != null && IsValid;
            }
        }

        void ExecuteIncreaseValueCommand()
        {
            try
            {
                // If this call throws, the lock is not released and the form is not cleared, so
                // the asset and the inputs remain after the error.
                CurrentClientHelper.ClientFixedAsset.IncreaseAssetValue(CurrentAsset.AssetID, _value.DataValue, _dateOfPurchase.DataValue, _note, CurrentAsset.AssetCode);

                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, CurrentUserSession.User.UserID);

                _messageBoxService.ShowInformation("The value of the Asset has been increased.");

                // Clearing EntityCode drops CurrentAsset and returns the fields to view mode.
                // Resetting the date and value to their empty markers breaks their rules again, so
                // the command stays disabled until new input is entered.
                EntityCode = string.Empty;
                EntityResult = null;
                CurrentAsset = null;
                DateOfPurchase.DataValue = GlobalConstants.MinimumDate;
                Value.DataValue = 0;
                Note = string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception goes to CheckExceptionType with GlobalException first, then is
                // logged under the User category and shown with its message.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.User);

                _messageBoxService.ShowError("IncreaseValueCommand Error:" + ex.Message);
            }
        }
        #endregion

        #endregion

        #region OnWindowClose

        /// <summary>
        /// Releases the current user's lock when the view unloads while an asset is still held.
        /// With no asset there is nothing to release.
        /// </summary>
        void OnWindowClose()
        {
            if (CurrentAsset != null)
            {
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, CurrentUserSession.User.UserID);
            }
        }
        #endregion
    }
}
