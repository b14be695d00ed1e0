namespace Infusion.ViewModels
{
  using System;
  using System.Windows;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using MEFedMVVM.ViewModelLocator;
  using System.ComponentModel.Composition;
  using Cinch;
  using Infusion.DataObjects;
  using Infusion.BFClient;
  using Infusion.BFProxy;
  using Infusion.CommonUtilities;
  using Infusion.CommonUtilities.Exceptions;
  using Infusion.CommonUtilities.Helpers;
  using Infusion.DataObjects;
  using Infusion.DataObjects.Helpers;
  using Infusion.DataObjects.Common;
  using Infusion.ViewModels.Helpers;
  using Infusion.ViewModels;
  using Infusion.BusinessUtilities;
  
  
  /// <summary>
  /// This class manages currency, adding, editing, libking to parent currencies, inverting etc.
  /// </summary>
  [ExportViewModel("FinSingleAccountBudgetViewModel", true)]
  public class ManageCurrencyViewModel : InfEditableValidatingViewModelBase
  {
      #region DataMembers

    private System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.Common.DOCurrency>  _activeCurrencies;
    /// <summary>
    /// set/get the collection of the active currencies that will be visisble.
    /// </summary>
    public static readonly PropertyChangedEventArgs _activeCurrenciesEventArgs 
      = ObservableHelper.CreateArgs<ManageCurrencyViewModel>(x => x.ActiveCurrencies);

    private Infusion.DataObjects.Common.DOCurrency  _baseCurrency;
    /// <summary>
    /// Set/get the base currency which will be used for currency convertions to baseCurrency etc.
    /// </summary>
    public static readonly PropertyChangedEventArgs _baseCurrencyEventArgs 
      = ObservableHelper.CreateArgs<ManageCurrencyViewModel>(x => x.BaseCurrency);

    /// <summary>
    /// Set/get if we want the application to be a multi currency application (ie entries, reports etc can be selected with different currencies).
    /// </summary>
    public static readonly PropertyChangedEventArgs _activateMultiCurrencyEventArgs 
      = ObservableHelper.CreateArgs<ManageCurrencyViewModel>(x => x.MultiCurrencyActive);

    private System.DateTime  _ratesForDate;
    /// <summary>
    /// Set/get the days for which exchange rates are built on (the default is today)
    /// </summary>
    public static readonly PropertyChangedEventArgs _ratesForDateEventArgs 
      = ObservableHelper.CreateArgs<ManageCurrencyViewModel>(x => x.RatesForDate);

    private Infusion.DataObjects.Common.DOCurrency  _selectedCurrency;
    /// <summary>
    /// Set/get the selected currency (to be edited for exchange rates etc)
    /// </summary>
    public static readonly PropertyChangedEventArgs _selectedCurrencyEventArgs 
      = ObservableHelper.CreateArgs<ManageCurrencyViewModel>(x => x.SelectedCurrency);

      #endregion

      public ManageCurrencyViewModel()
      {
          this.AddCurrencyCommand = new SimpleCommand<object, object>(x => CanExecuteAddCurrencyCommand, x => ExecuteAddCurrencyCommand());
          this.EditCurrencyRateCommand = new SimpleCommand<object, object>(x => CanExecuteEditCurrencyRateCommand, x => ExecuteEditCurrencyRateCommand());
          // The default DateTime differs from Now, so the setter always runs here, but
          // _activeCurrencies is still null, so no fetch happens during construction.
          this.RatesForDate = System.DateTime.Now;
      }

      #region Commands

      #region AddCurrencyCommand

      /// <summary>
      /// Set/get if AddCurrencyCommand command can be executed.
      /// </summary>
      private bool CanExecuteAddCurrencyCommand
      {
          get
          {
              return true;
          }
      }

      /// <summary>
      /// Set/get the AddCurrencyCommand command.
      /// </summary>
      public SimpleCommand<object, object> AddCurrencyCommand { get; private set; }

      /// <summary>
      /// The method that is called when AddCurrencyCommand command is executed.
      /// </summary>
      private void ExecuteAddCurrencyCommand()
      {
          try
          {

              // Create the add currency window and reload (when saved) the active currencies collection          
              var modalWindow = new AddEditCurrencyViewModel();
              // "Common.GenericWindow" is the registered window key that hosts the dialog's view
              // model.
              bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", modalWindow);
              // A null result (dialog closed with no result) is treated the same as false, so
              // nothing is reloaded.
              if (result.HasValue && result.Value == true)
              {
                  //  update the active currencies collection.
                  this.ActiveCurrencies = null;

              }
          }
          catch (Exception ex)
          {
              // check if the Exception type is of the type needing to be wrapped.
              ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
              _messageBoxService.ShowError(ex.Message);
              // We have decided to use the new exclusive logger
              CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.Error);
          }
      }

      #endregion

      #region EditCurrencyRateCommand

      /// <summary>
      /// Set/get if EditCurrencyCommand command can be executed.
      /// </summary>
      private bool CanExecuteEditCurrencyRateCommand
      {
          get
          {
              // Edit needs a selection because its execute method reads
              // SelectedCurrency.CurrencyRate.
              return SelectedCurrency != null;
          }
      }

      /// <summary>
      /// Set/get the EditCurrencyRateCommand command.
      /// </summary>
      public SimpleCommand<object, object> EditCurrencyRateCommand { get; private set; }

      /// <summary>
      /// The method that is called when EditCurrencyCommand command is executed.
      /// </summary>
      private void ExecuteEditCurrencyRateCommand()
      {
          try
          {
              // Create the edit currency rate window and reload (when saved) the active currencies collection          
              var modalWindow = new EditCurrencyRateViewModel();
              // The dialog edits the selected currency's own rate object, so its changes show in
              // the list immediately.
              modalWindow.CurrencyRate = this.SelectedCurrency.CurrencyRate;
              // BeginEdit is called on both the rate and its currency so a cancel can restore both
              // of them.
              modalWindow.CurrencyRate.BeginEdit();
              modalWindow.CurrencyRate.Currency.BeginEdit();
              bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", modalWindow);
              if (result.HasValue && result.Value == true)
              {
                  // Both edits are committed only on an explicit true result; false or null falls
                  // through to cancel.
                  modalWindow.CurrencyRate.EndEdit();
                  // After committing, the active list is refreshed with rates for RatesForDate.
                  modalWindow.CurrencyRate.Currency.EndEdit();
                  //  update the active currencies collection.
                  ActiveCurrencies.UpdateListsLive(CurrentClientHelper.ClientFinancial.GetCurrenciesWithRates(this.RatesForDate, System.DateTime.Now)); // get the latest ones.
              }
              else
              {
                  modalWindow.CurrencyRate.CancelEdit();
                  modalWindow.CurrencyRate.Currency.CancelEdit();
              }
          }
          catch (Exception ex)
          {
              // check if the Exception type is of the type needing to be wrapped.
              ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
              // The command name is prefixed so the error can be told apart from the add command's
              // message.
              _messageBoxService.ShowError("EditCurrencyRateCommand Error:" + ex.Message);
              // We have decided to use the new exclusive logger
              CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.Error);
          }
      }
 
      #endregion

      #endregion

      /// <summary>
      /// Set/get the collection of the active currencies that will be visisble.
      /// </summary>
      public System.Collections.ObjectModel.ObservableCollection<Infusion.DataObjects.Common.DOCurrency> ActiveCurrencies
      {
          get
          {
              if (_activeCurrencies == null)
              {
                  // Assigned through the setter so that change notification fires and the first
                  // currency becomes selected. A null result from the service would leave the
                  // field null and retry the fetch on every read.
                  this.ActiveCurrencies = new System.Collections.ObjectModel.ObservableCollection<DOCurrency>(CurrentClientHelper.ClientFinancial.GetCurrenciesWithRates(this.RatesForDate, System.DateTime.Now));
              }
              return _activeCurrencies;
          }
          set
          {
              // Reference comparison: setting the same instance, or null over null, raises no
              // notification and keeps the current selection.
              if (_activeCurrencies == value)
                  return;

              _activeCurrencies = value;
              NotifyPropertyChanged(_activeCurrenciesEventArgs);

              // we want to initially select the fist currency for editing.
              if (_activeCurrencies != null && _activeCurrencies.Count > 0)
                  this.SelectedCurrency = _activeCurrencies[0];
          }
      }

      /// <summary>
      /// Set/get the base currency which will be used for currency convertions to baseCurrency etc.
      /// </summary>
      public Infusion.DataObjects.Common.DOCurrency BaseCurrency
      {
          get
          {
              // A setting of 0 means no base currency is configured; the getter then returns null
              // without a lookup.
              if (_baseCurrency == null && CurrentApplicationSettingContext.System_BaseCurrency != 0)
              {
                  this.BaseCurrency = CurrentClientHelper.ClientFinancial.GetCurrencyByID(CurrentApplicationSettingContext.System_BaseCurrency);
              }
              return _baseCurrency;
          }
          set
          {
              // Reference comparison; assigning an equal but distinct currency object still
              // notifies.
              if (_baseCurrency == value)
                  return;

              _baseCurrency = value;
              NotifyPropertyChanged(_baseCurrencyEventArgs);
          }
      }

      /// <summary>
      /// Set/get if we want the application to be a multi currency application (ie entries, reports etc can be selected with different currencies).
      /// </summary>
      public bool MultiCurrencyActive
      {
          get { return CurrentApplicationSettingContext.System_MultiCurrencyActive; }
          set
          {
              // check if the user really wants to turn on multi currency for the application (it cannot be turned off)
              if (value && _messageBoxService.ShowYesNo("Are you sure you wish to activate multi currency?" + Environment.NewLine + "This cannot be turned off once activated.",
                                                          CustomDialogIcons.Question) == CustomDialogResults.No)
              {
                  // Answering No stores false in the setting below instead of leaving it
                  // unchanged.
                  value = false;
              }

              // Stored before the base currency check so that the check below can revert it.
              CurrentApplicationSettingContext.System_MultiCurrencyActive = value;

              // check if a base currency has to be assigned.
              if (value == true && CurrentApplicationSettingContext.System_BaseCurrency == 0)
              {
                  var modalWindow = new BaseCurrencyViewModel();
                  bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", modalWindow);
                  // Only an explicit false reverts activation; true or null goes on to load the
                  // base currency from the setting.
                  if (result.HasValue && result.Value == false)
                  {
                      CurrentApplicationSettingContext.System_MultiCurrencyActive = false;
                  }
                  else
                  {
                      // The id is read back from the setting after the dialog closes.
                      this.BaseCurrency = CurrentClientHelper.ClientFinancial.GetCurrencyByID(CurrentApplicationSettingContext.System_BaseCurrency);
                  }
              }
              
              // Raised even when the value was coerced or reverted, so a bound control rereads the
              // stored setting through the getter.
              NotifyPropertyChanged(_activateMultiCurrencyEventArgs);
          }
      }

      /// <summary>
      /// Set/get the days for which exchange rates are built on (the default is today)
      /// </summary>
      public System.DateTime RatesForDate
      {
          get
          {
              return _ratesForDate;
          }
          set
          {
              if (_ratesForDate == value)
                  return;

              _ratesForDate = value;
              NotifyPropertyChanged(_ratesForDateEventArgs);

              // Clearing the list makes the next read of ActiveCurrencies reload it for the new
              // date; the getter does the fetch, so nothing is fetched until a binding or caller
              // reads it.
              this.ActiveCurrencies = null;
          }
      }


      /// <summary>
      /// Set/get the selected currency (to be edited for exchange rates etc)
      /// </summary>
      public Infusion.DataObjects.Common.DOCurrency SelectedCurrency
      {
          get
          {
              return _selectedCurrency;
          }
          set
          {
              if (_selectedCurrency == value)
                  return;

              _selectedCurrency = value;
              NotifyPropertyChanged(_selectedCurrencyEventArgs);
          }
      }
  }
}
