/*
 * Drives a window for selling a fixed asset. The user picks an asset by code and enters a sale
 * date and value, and the view model previews the sale value and the loss or gain before it
 * records the sale. Setting EntityResult sets EntityCode, which loads the asset and assigns
 * CurrentAsset. That setter checks the sale account codes and takes a record lock, and only when
 * the lock is obtained does it switch the data wrappers to AddNew so the date and value become
 * editable. Changes to the date or value recompute CurrentSaleValue while the form is valid. The
 * sell command records the sale, releases the lock and resets every field, and unloading the view
 * releases any lock still held.
 */
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Infusion.ViewModels
{
    /// <summary>
    /// SellAssetViewModel
    /// </summary>
    [ExportViewModel("SellAssetViewModel")]
    public class SellAssetViewModel :
        InfValidatingViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SellAssetViewModel()
        {
            DisplayName = "Sell Asset";
            IsFloat = true;

            #region Commands
            // The command's availability is read from CanExecuteSellAssetCommand each time it is
            // queried, and the command parameter is ignored.
            this.SellAssetCommand =
                new SimpleCommand<object, object>(
                    delegate { return CanExecuteSellAssetCommand; },
                    delegate { ExecuteSellAssetCommand(); });
            #endregion

            #region Setup DataWrapper Properties and rules
            // The wrappers are assigned through the private setters, which also attach the
            // handlers that recalculate the sale value. Static fields are initialised before any
            // instance constructor runs, so the change args passed here are already set.
            DateOfSale = new DataWrapper<System.DateTime>(this, _dateOfSaleChangeArgs);
            Value = new DataWrapper<double>(this, _valueChangeArgs);

            // The rule is broken when the date falls outside the financial year that begins at
            // System_FinancialYear. For a year starting on day D, dates from D up to but not
            // including D plus one year pass. It stays quiet while the wrapper is read-only or the
            // date is empty, so the empty-date message is not repeated.
            _dateOfSaleFinYearRule = new SimpleRule("DataValue", "Date of sale must be within the current Financial Year.",
                                                                delegate(object domainObject)
                                                                {
                                                                    DataWrapper<System.DateTime> dr = (DataWrapper<System.DateTime>)domainObject;

                                                                    return dr.IsEditable &&
                                                                        !_dateOfSaleEmptyRule.ValidateRule(dr) &&
                                                                        (dr.DataValue < CurrentApplicationSettingContext.System_FinancialYear ||
                                                                        dr.DataValue >= CurrentApplicationSettingContext.System_FinancialYear.AddYears(1));

                                                                });

            // The rule is broken only when the date is editable, set, inside the financial year
            // and earlier than the loaded asset's PurchaseDate. The date rules are layered so that
            // at most one date message applies at a time.
            _dateOfSalePurchaseRule = new SimpleRule("DataValue", "Date of sale must not be prior to original purchase date.",
                                                                delegate(object domainObject)
                                                                {
                                                                    DataWrapper<System.DateTime> dr = (DataWrapper<System.DateTime>)domainObject;

                                                                    return dr.IsEditable &&
                                                                        !_dateOfSaleEmptyRule.ValidateRule(dr) && EntityResult != null &&
                                                                        !_dateOfSaleFinYearRule.ValidateRule(dr) && dr.DataValue < ((DOFixedAsset)(EntityResult)).PurchaseDate;
                                                                });

            DateOfSale.AddRule(_dateOfSaleEmptyRule);
            DateOfSale.AddRule(_dateOfSaleFinYearRule);
            DateOfSale.AddRule(_dateOfSalePurchaseRule);

            // Only a negative amount breaks this rule. Zero passes here and is confirmed by
            // Validate when the user sells.
            Value.AddRule(_valueZeroRule);

            //Cache a list of types that are DataWrappers, so reflection is only used once
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<SellAssetViewModel>(this);

            //Set to View Mode to start with
            DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);

            #endregion

            // Starting from the MinimumDate sentinel makes the empty-date rule report a missing
            // date until one is entered. The change handler fires, but with no code or asset it
            // does nothing.
            DateOfSale.DataValue = GlobalConstants.MinimumDate;
            // Gives the bindings a sale value object before any asset has been chosen.
            CurrentSaleValue = CurrentClientHelper.ClientFixedAsset.CreateFixedAssetSaleValue();

            //we use this to decouple ourselves from the view
            _viewAwareStatusService.ViewUnloaded += new Action(_viewAwareStatusService_ViewUnloaded);
        }

        /// <summary>
        /// Runs when the view unloads and releases the record lock on the current asset, if there
        /// is one.
        /// </summary>
        void _viewAwareStatusService_ViewUnloaded()
        {
            OnWindowClose();
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Part of the sell command's availability test, together with IsValid.
        /// </summary>
        bool _isValid = true;

        /// <summary>
        /// Holds the wrapper properties found by reflection in the constructor. Every mode change
        /// and the IsValid check iterate this list instead of reflecting again.
        /// </summary>
        IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        static SimpleRule _dateOfSaleFinYearRule = null;
        static SimpleRule _dateOfSalePurchaseRule = null;
        #endregion

        #region EntityResult

        object _entityResult;
        public static readonly PropertyChangedEventArgs _entityResultEventArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.EntityResult);

        /// <summary>
        /// Gets the EntityResult.
        /// </summary>
        public object EntityResult
        {
            get { return _entityResult; }
            // A non-null value must be a DOFixedAsset, or the cast below throws. Its AssetCode
            // goes to EntityCode, whose setter loads, validates and locks the asset. Setting null
            // only stores the value and notifies; it does not release the lock or change the
            // wrappers' mode.
            set
            {
                if (_entityResult == value)
                    return;

                _entityResult = value;

                //update the datawrapper
                if (_entityResult != null)
                {
                    this.EntityCode = ((DOFixedAsset)EntityResult).AssetCode;

                    // The focus request on the Value field is best effort. Any exception it throws
                    // is swallowed, so selecting an asset still completes.
                    try
                    {
                        RaiseFocusEvent("Value");
                    }
                    catch { }
                    
                }

                // Update bindings, no broadcast
                NotifyPropertyChanged(_entityResultEventArgs);
            }
        }
        #endregion 

        #region CurrentSaleValue

        DOFixedAssetSaleValue _currentSaleValue;

        public static readonly PropertyChangedEventArgs _currentSaleValueEventArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.CurrentSaleValue);

        /// <summary>
        /// Gets the CurrentSaleValue.
        /// </summary>
        public DOFixedAssetSaleValue CurrentSaleValue
        {
            get { return _currentSaleValue; }
            set 
            {
                if (_currentSaleValue == value)
                    return;

                _currentSaleValue = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_currentSaleValueEventArgs);
                // LossGainText is computed from the sale value, so its binding must be refreshed
                // whenever the sale value is replaced.
                NotifyPropertyChanged(_lossGainTextEventArgs);
            }
        }
        #endregion

        #region CurrentViewMode

        static PropertyChangedEventArgs currentViewModeChangeArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.CurrentViewMode);

        ViewMode currentViewMode = ViewMode.AddNew;
        /// <summary>
        /// Gets the ViewMode instance for this viewmodel
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return currentViewMode;
            }
            // Unlike the other setters there is no equality check, so assigning the same mode
            // still reapplies it to the wrappers and raises the notification. Only AddNew does
            // extra work: when an asset is loaded and the form is valid, it recalculates the sale
            // value from the current inputs.
            set
            {
                currentViewMode = value;

                switch (currentViewMode)
                {
                    case ViewMode.AddNew:
                        if (EntityResult != null && IsValid)
                        {
                            CurrentSaleValue = CurrentClientHelper.ClientFixedAsset.CalculateSaleValue(((DOAsset)((DOFixedAsset)EntityResult)).AssetID, Value.DataValue, DateOfSale.DataValue);
                        }
                        break;
                    case ViewMode.Edit:
                        break;
                    case ViewMode.View:
                        break;
                }

                //Iterate DataWrappers and change their mode
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, currentViewMode);
                //Notify state changed
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }
        #endregion

        #region EntityType prop

        public static readonly PropertyChangedEventArgs _entityTypeEventArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.EntityType);

        /// <summary>
        /// Defaults to FixedAsset and is exposed for binding; nothing in this class changes it.
        /// </summary>
        LookupGridType _entityType = LookupGridType.FixedAsset;

        public LookupGridType EntityType
        {
            get { return _entityType; }
            set
            {
                if (_entityType == value)
                    return;

                _entityType = value;

                NotifyPropertyChanged(_entityTypeEventArgs);
            }
        }
        #endregion

        #region EntityCode Prop

        string _entityCode;
        public static readonly PropertyChangedEventArgs _entityCodeEventArgs =
           ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.EntityCode);
        /// <summary>
        /// Gets\sets teh Entity Code, when this first gets set we perform the query that  
        /// returns our result
        /// </summary>
        public string EntityCode
        {
            get { return _entityCode; }
            // A blank code returns the wrappers to View mode. Otherwise the asset is loaded. If it
            // is unsold, it is handed to CurrentAsset, whose setter validates it and takes the
            // lock. If it is already sold, the user is told and the selection is cleared.
            set
            {
                if (_entityCode == value)
                    return;

                _entityCode = value;

                if (string.IsNullOrWhiteSpace(_entityCode))
                {
                    DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);
                }
                else //it has changed
                {
                    DOFixedAsset asset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(_entityCode);

                    // A SoldDate still equal to the MinimumDate sentinel marks an asset that has
                    // never been sold.
                    if (asset.SoldDate == GlobalConstants.MinimumDate)
                    {
                        try
                        {
                            CurrentAsset = asset;
                        }
                        catch (ValidationException ex)
                        {
                            _messageBoxService.ShowInformation(ex.Message);
                            // The backing field is written directly so this setter is not
                            // re-entered. The notification at the end still publishes the cleared
                            // code.
                            _entityCode = string.Empty;
                        }
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("The selected Asset has already been sold.");
                        _entityCode = string.Empty;
                        // Clears EntityResult's backing field without a notification. Assigning
                        // null to CurrentAsset below releases any lock on the previously loaded
                        // asset and returns the wrappers to View mode.
                        _entityResult = null;
                        CurrentAsset = null;
                    }

                }

                // Raised on every path, so the bound text shows the stored code. That code may
                // have been cleared to empty even though the user typed something.
                NotifyPropertyChanged(_entityCodeEventArgs);
            }
        }

        #endregion

        #region Value

        static readonly PropertyChangedEventArgs _valueChangeArgs =
                ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.Value);

        DataWrapper<double> _value;

        public DataWrapper<double> Value
        {
            get { return _value; }
            private set
            {
                if (_value == value)
                    return;

                _value = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_valueChangeArgs);

                // The handler is attached to each wrapper this setter assigns. In this class that
                // happens once, from the constructor.
                _value.PropertyChanged += new PropertyChangedEventHandler(_value_PropertyChanged);
            }
        }

        /// <summary>
        /// The handler ignores which property changed, so any notification from the wrapper
        /// triggers the recalculation.
        /// </summary>
        void _value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recalculates only with a loaded asset and all wrappers valid. A negative value or a
            // rejected date leaves the previous sale value in place.
            if (EntityResult != null && IsValid)
            {
                // The client helper computes the sale value from the asset ID, the entered amount
                // and the sale date. Replacing CurrentSaleValue also refreshes LossGainText.
                CurrentSaleValue = CurrentClientHelper.ClientFixedAsset.CalculateSaleValue(((DOAsset)((DOFixedAsset)EntityResult)).AssetID, Value.DataValue, DateOfSale.DataValue);
            }
        }


        /// <summary>
        /// Static, so one rule instance is shared by every view model. Its delegate only reads the
        /// wrapper passed in.
        /// </summary>
        static SimpleRule _valueZeroRule = new SimpleRule("DataValue", "A sale value cannot be less than zero.",
                                                                delegate(object domainObject)
                                                                {
                                                                    DataWrapper<double> dr = (DataWrapper<double>)domainObject;

                                                                    return dr.DataValue < 0;
                                                                });

        #endregion

        #region Date prop

        static readonly PropertyChangedEventArgs _dateOfSaleChangeArgs =
                ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.DateOfSale);

        DataWrapper<System.DateTime> _dateOfSale;

        public DataWrapper<System.DateTime> DateOfSale
        {
            get { return _dateOfSale; }
            private set
            {
                if (_dateOfSale == value)
                    return;

                _dateOfSale = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_dateOfSaleChangeArgs);

                _dateOfSale.PropertyChanged += new PropertyChangedEventHandler(_dateOfSale_PropertyChanged);
            }
        }

        void _dateOfSale_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An asset chosen by typing a code sets CurrentAsset but not EntityResult. This loads
            // it into the backing field so the calculation below has an asset to work from.
            if (!string.IsNullOrWhiteSpace(_entityCode) && _entityResult == null)
            {
                _entityResult = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(_entityCode);
            }

            if (EntityResult != null && IsValid)
            {
                bool activeBookValue = false;

                // Outstanding depreciation means any depreciation record that is active, has a
                // positive book value and rate, and was last processed before the sale date.
                foreach (DOAssetDepreciation assdep in CurrentAsset.AssetDepreciations)
                {
                    if (assdep.Depreciation.IsActive &&
                        assdep.CurrentBookValue > 0 &&
                        assdep.DepLastProcessed < _dateOfSale.DataValue &&
                        assdep.DepreciationRate > 0)
                    {
                        activeBookValue = true;
                    }
                }

                if (activeBookValue)
                {
                    // Declining the prompt still lets the sale value be recalculated below, using
                    // the book value as it stands.
                    if (_messageBoxService.ShowYesNo(string.Format("The selected Asset has not been fully Depreciated to the entered sale date '{0}'." +
                                                                    Environment.NewLine + "Would you like to run depreciation up to this date?",
                                                                    _dateOfSale.DataValue.ToShortDateString()),
                                                                    CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // Depreciation is processed up to the date LastOfMonth returns for the
                        // sale date. The asset is then reloaded so its book value reflects the
                        // run. If the reloaded object is a different instance, the setter releases
                        // the old copy's lock and takes it again for the same code.
                        CurrentClientHelper.ClientFixedAsset.ProcessDepreciation(_dateOfSale.DataValue.LastOfMonth());

                        //update current asset with new book value
                        CurrentAsset = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(_currentAsset.AssetCode);
                    }
                }

                // Recalculated whether or not depreciation was run.
                CurrentSaleValue = CurrentClientHelper.ClientFixedAsset.CalculateSaleValue(((DOAsset)((DOFixedAsset)EntityResult)).AssetID, Value.DataValue, DateOfSale.DataValue);
            }
        }

        /// <summary>
        /// The MinimumDate sentinel stands for no date. This rule does not check IsEditable, so it
        /// applies in every mode.
        /// </summary>
        static SimpleRule _dateOfSaleEmptyRule = new SimpleRule("DataValue", "Date of sale cannot be empty.",
                                                    delegate(object domainObject)
                                                    {
                                                        DataWrapper<System.DateTime> dr = (DataWrapper<System.DateTime>)domainObject;

                                                        return dr.DataValue == GlobalConstants.MinimumDate;
                                                    });
        #endregion

        #region CurrentAsset

        DOFixedAsset _currentAsset;

        public static readonly PropertyChangedEventArgs _selectedAssetEventArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.CurrentAsset);

        /// <summary>
        /// Gets the CurrentAsset.
        /// </summary>
        public DOFixedAsset CurrentAsset
        {
            get { return _currentAsset; }
            // Order matters here. First release the lock on the previous asset. Then validate the
            // new asset's sale account codes; a failure shows the message and treats the value as
            // null. Then store it and try to lock it. A lock switches the wrappers to AddNew; no
            // lock clears the asset, code and EntityResult fields and switches them to View.
            set 
            {
                if (_currentAsset == value)
                    return;

                if (_currentAsset != null)
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, _currentAsset.AssetCode, CurrentUserSession.User.UserID);
                }

                if (value != null)
                {
                    //check to make sure its ok to sell
                    try
                    {
                        CurrentClientHelper.ClientFixedAsset.ValidateAssetSaleAccountCodes(false,value);
                    }
                    catch (ValidationException ex)
                    {
                        _messageBoxService.ShowInformation(ex.Message);
                        value = null;
                        // The field is written directly because this setter is often running
                        // inside the EntityCode setter.
                        _entityCode = string.Empty;
                    }
                }

                
                _currentAsset = value;

                if (_currentAsset != null)
                {
                    bool isLocked = false;
                    try
                    {
                        // A RecordLockException is broadcast on Common.RecordLocked and leaves
                        // isLocked false, so the asset is dropped below.
                        isLocked = CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOFixedAsset).FullName, _currentAsset.AssetCode, false, true);
                    }
                    catch (RecordLockException lockException)
                    {
                        Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked",
                            new DORecordLockInfo(lockException, RecordLockingType.FixedAsset));
                    }

                    if (isLocked)
                    {
                        DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.AddNew);
                    }
                    else
                    {
                        // The asset, code and EntityResult fields are cleared without their own
                        // notifications. Only the CurrentAsset notification below is raised here.
                        _currentAsset = null;
                        _entityCode = string.Empty;
                        _entityResult = null;
                        DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);
                    }
                }
                else
                {
                    DataWrapperHelper.SetMode(_cachedListOfDataWrappers, ViewMode.View);
                }

                NotifyPropertyChanged(_selectedAssetEventArgs);        
            }
        }
        #endregion

        #region Note

        string _note = string.Empty;
        public static readonly PropertyChangedEventArgs noteEventArgs =
          ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.Note);

        /// <summary>
        /// Gets or sets the asset sale note.
        /// </summary>
        public string Note
        {
            get { return _note; }
            set
            {
                if (_note == value)
                    return;
                _note = value;
                NotifyPropertyChanged(noteEventArgs);
            }
        }
        #endregion

        #region LossGainText

        public static readonly PropertyChangedEventArgs _lossGainTextEventArgs =
            ObservableHelper.CreateArgs<SellAssetViewModel>(x => x.LossGainText);

        /// <summary>
        /// Gets the LossGainText.
        /// </summary>
        public string LossGainText
        {
            // Returns the neutral caption until a sale value exists. After that, IsLossOnSale
            // picks between loss and gain.
            get
            {
                if (_currentSaleValue != null)
                {
                    if (_currentSaleValue.IsLossOnSale)
                    {
                        return "Loss On Sale";
                    }
                    else
                    {
                        return "Gain On Sale";
                    }
                }
                else
                {
                    return "Loss/Gain on Sale";
                }
            }
        }

        #endregion

        #region IsValid
        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Combines the base validation with every cached wrapper's rules. The
                // recalculation handlers and the sell command both depend on this.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }
        #endregion

        /// <summary>
        /// Only a zero amount asks for confirmation, and answering No cancels the sale. Negative
        /// amounts are already blocked by the value rule.
        /// </summary>
        private bool Validate()
        {
            bool retval = true;
                       
            //Confirm no void sale
            if (_value.DataValue == 0 && _messageBoxService.ShowYesNo("Are you sure you want to sell this Asset for zero amount?", CustomDialogIcons.Question) == CustomDialogResults.No)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Releases the lock only while an asset is held.
        /// </summary>
        private void OnWindowClose()
        {
            if (CurrentAsset != null)
            {
                CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, _currentAsset.AssetCode, CurrentUserSession.User.UserID);
            }

        }

        #region Commands

        #region SellAssetCommand

        /// <summary>
        /// Gets the SellAssetCommand command.
        /// </summary>
        public SimpleCommand<object, object> SellAssetCommand
        {
            get;
            private set;
        }

        private bool CanExecuteSellAssetCommand
        {
            get
            {
                // Requires a loaded asset, valid wrappers and a valid sale date.
                return _isValid && IsValid && CurrentAsset != null && DateOfSale.IsValid;
            }
        }

        private void ExecuteSellAssetCommand()
        {
            try
            {
                if (Validate())
                {
                    // The sale is recorded from the previewed CurrentSaleValue, not recomputed, so
                    // it reflects the last successful recalculation.
                    CurrentClientHelper.ClientFixedAsset.SellFixedAsset(((DOAsset)((DOFixedAsset)EntityResult)).AssetID, CurrentSaleValue, _note);

                    _messageBoxService.ShowInformation("The Asset has been sold.");

                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOFixedAsset).FullName, CurrentAsset.AssetCode, CurrentUserSession.User.UserID);

                    // Now reset the state of the form for another sale.
                    _dateOfSale.PropertyChanged -= _dateOfSale_PropertyChanged;
                    // With the date handler detached above, clearing the fields cannot reload the
                    // asset or prompt about depreciation. The handler is reattached once the reset
                    // is done.
                    EntityResult = null;

                    // Clear the form.
                    CurrentAsset = null;
                    // Resetting to the sentinel makes the empty-date rule report the date as
                    // missing for the next sale.
                    DateOfSale.DataValue = GlobalConstants.MinimumDate;
                    // A blank code puts the wrappers back into View mode.
                    EntityCode = string.Empty;
                    // Fires the value handler, which does nothing because EntityResult is now
                    // null.
                    Value.DataValue = 0;
                    // A fresh sale value object resets the loss or gain caption for the next sale.
                    CurrentSaleValue = CurrentClientHelper.ClientFixedAsset.CreateFixedAssetSaleValue();
                    Note = string.Empty;

                    _dateOfSale.PropertyChanged += _dateOfSale_PropertyChanged;

                    // Refresh the assets screen
                    Cinch.Mediator.Instance.NotifyColleagues<bool>("FixedAsset.RefreshAssetGrid ", true);
                }
            }
            catch (Exception ex)
            {
                // Every exception from the sale, the lock release or the reset ends up here. It is
                // passed to ExceptionHelper.CheckExceptionType, then logged and shown, and this
                // handler does not reset the form.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                //Log Error
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion


        #endregion
    }
}
