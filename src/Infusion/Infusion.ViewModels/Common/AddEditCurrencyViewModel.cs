/*
 * Lets the user pick a currency to add and fetches its rate against the base currency on a
 * background task, then saves the currency and a rate record when OK runs. Setting Currencies
 * inserts a prompt entry and a divider and selects the prompt. Outside test mode, each change of
 * SelectedCurrency clears the manual flag, the rate and CurrencyRate, and starts a new lookup when
 * the currency's ID is nonzero. The lookup builds a DOCurrencyRate, and the completion step copies
 * its UnitPerBase into ExchangeRate only if it still belongs to the selected currency.
 * ExecuteOKCommand validates, saves the currency and then the rate, closes the popup and
 * broadcasts the change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using CommonUtils = Infusion.CommonUtilities;
using DataObjects = Infusion.DataObjects;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Common;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// AddCurrency View Model.
    /// </summary>
    [ExportViewModel("AddEditCurrencyViewModel", true)]
    public class AddEditCurrencyViewModel : InfValidatingViewModelBase
    {
        #region Private Member Variables

        /// <summary>
        /// Runs the rate lookup away from the UI thread; the work delegate ignores its double
        /// argument and returns the fetched rate.
        /// </summary>
        Cinch.BackgroundTaskManager<double, double> _bgWorker;
        /// <summary>
        /// One-second timer, started when each lookup begins and stopped when it ends; its Elapsed
        /// handler only sets _sufficientTimeElapsed.
        /// </summary>
        System.Timers.Timer _timer;
        /// <summary>
        /// Set true once a lookup has run for a full timer interval, and reset to false when the
        /// lookup finishes.
        /// </summary>
        bool _sufficientTimeElapsed;

        /// <summary>
        /// List shown to the user, including the inserted prompt and divider entries; filled on
        /// first read of Currencies.
        /// </summary>
        private List<DOCurrency> _currencies;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currenciesEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.Currencies);

        /// <summary>
        /// Current choice; code here treats a CurrencyID of 0 as no real currency, which blocks OK,
        /// manual entry and the lookup.
        /// </summary>
        private DOCurrency _selectedCurrency;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCurrencyEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.SelectedCurrency);

        /// <summary>
        /// Loaded from the financial client on first read of BaseCurrency.
        /// </summary>
        private DOCurrency _baseCurrency;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _baseCurrencyEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.BaseCurrency);

        /// <summary>
        /// Set only by IsManualRateCommand and cleared by a change of selection; when true,
        /// ExecuteOKCommand saves the rate as manual and confirmed.
        /// </summary>
        private bool _isManualRate;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isManualRateEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.IsManualRate);

        /// <summary>
        /// Rate shown and saved; 0 means no rate yet, which keeps OK disabled.
        /// </summary>
        private double _exchangeRate;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _exchangeRateEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.ExchangeRate);

        /// <summary>
        /// Bound to the busy indicator; true from the start of a lookup until its completion step
        /// runs.
        /// </summary>
        private bool _showIndicator;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _showIndicatorEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.ShowIndicator);

        /// <summary>
        /// Written only by the YahooURL setter; the getter builds its value from the selected and
        /// base currencies.
        /// </summary>
        private string _yahooURL;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _yahooURLEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.YahooURL);

        /// <summary>
        /// Rate record from the last lookup for the current selection, or null when the selection
        /// has changed since or no lookup has matched.
        /// </summary>
        private DOCurrencyRate _currencyRate;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currencyRateEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.CurrencyRate);

        /// <summary>
        /// When true, the SelectedCurrency setter skips resetting the rate state and starting a
        /// lookup.
        /// </summary>
        private bool _isTestMode;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isTestModeEventArgs =
          ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.IsTestMode);

        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public AddEditCurrencyViewModel()
        {
            DisplayName = "Add Currency";

            // Command to OK / Save Currency
            OKCommand = new SimpleCommand<object, object>(
              x => CanExecuteOKCommand, x => ExecuteOKCommand());

            // Command to Manual Rate
            IsManualRateCommand = new SimpleCommand<object, object>(
                x => CanExecuteIsManualRateCommand, x => ExecuteIsManualRateCommand());

            // Opens the rate page for the current currency pair in the browser.
            StartBrowserCommand = new SimpleCommand<object, object>(
                x => CanExecuteStartBrowserCommand, x => ExecuteStartBrowserCommand());

            _timer = new System.Timers.Timer(1000);
            // Removing the handler before adding it keeps a single subscription.
            _timer.Elapsed -= _timer_Elapsed;
            _timer.Elapsed += _timer_Elapsed;

            // The first delegate is the background work and returns the rate; the second runs once
            // the work completes.
            _bgWorker = new Cinch.BackgroundTaskManager<double, double>(
                args => // Operation to be performed in background
                {
                    ShowIndicator = true;
                    _timer.Start();

                    #region get rate from Yahoo
                    // Snapshot of the selection taken before the slow call, so the result is
                    // stored only if the user has not picked another currency meanwhile, e.g. a
                    // lookup started for one currency is dropped if the user switches to another
                    // before it returns.
                    DOCurrency currency = _selectedCurrency;
                    // Reading BaseCurrency here may load it lazily on the background thread before
                    // the pair is looked up by short codes.
                    double result = GlobalFunctions.GetLatestYahooExchangeRate(BaseCurrency.ShortCode, currency.ShortCode);
                    DOCurrencyRate rate = CurrentClientHelper.ClientFinancial.CreateCurrencyRate(currency, DateTime.Now, result);
                    if (currency == _selectedCurrency)
                        CurrencyRate = rate;
                    #endregion
                    // Resetting the flag makes the next lookup start from false.
                    _timer.Stop();
                    _sufficientTimeElapsed = false;
                    return result;
                },
              result => // On process complete
              {
                  ShowIndicator = false;
                  // Second guard against a stale rate: it is copied into ExchangeRate only if its
                  // CurrencyID still matches the selection; otherwise it is cleared so OK builds a
                  // fresh record from the typed rate.
                  if (CurrencyRate != null && CurrencyRate.CurrencyID == _selectedCurrency.CurrencyID)
                      ExchangeRate = CurrencyRate.UnitPerBase;
                  else
                      CurrencyRate = null;
              });
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _sufficientTimeElapsed = true;
        }

        #endregion

        #region OKCommand

        /// <summary>
        /// Gets whether OK Command can Execute.
        /// </summary>
        bool CanExecuteOKCommand
        {
            // OK needs a currency with a nonzero ID and a nonzero rate, fetched or typed; the null
            // check is first because SelectedCurrency is read next.
            get { return _selectedCurrency != null && SelectedCurrency.CurrencyID != 0 && ExchangeRate != 0; }
        }

        /// <summary>
        /// Gets the OKCommand, to Save a New Currency.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Order matters: validate, make sure a rate record exists, save the currency, adjust and
        /// save the rate, close, then notify.
        /// </summary>
        void ExecuteOKCommand()
        {
            // A failed check has already told the user; nothing is saved.
            if (!ValidateViewModel())
            {
                return;
            }

            // No matching lookup result, so a rate record is built from the current ExchangeRate,
            // dated now.
            if (CurrencyRate == null)
                CurrencyRate = CurrentClientHelper.ClientFinancial.CreateCurrencyRate(SelectedCurrency, DateTime.Now, ExchangeRate);

            // A currency added here is saved as active.
            SelectedCurrency.IsActive = true;

            // Keeps the stored account ID in step with the chosen account object;
            // ValidateViewModel has already required the account to be set.
            if (SelectedCurrency.RealisedGainLossAccount != null && SelectedCurrency.RealisedGainLossAccountID != SelectedCurrency.RealisedGainLossAccount.AccountID)
            {
                SelectedCurrency.RealisedGainLossAccountID = SelectedCurrency.RealisedGainLossAccount.AccountID;
            }

            CurrentClientHelper.ClientFinancial.SaveCurrency(SelectedCurrency);

            // For a manual rate the typed ExchangeRate overwrites whatever the lookup produced,
            // and the record is flagged manual and confirmed.
            if (IsManualRate)
            {
                CurrencyRate.IsManual = true;
                CurrencyRate.IsConfirmed = true;
                CurrencyRate.UnitPerBase = ExchangeRate;
            }

            CurrentClientHelper.ClientFinancial.SaveCurrencyRate(CurrencyRate);

            // Close
            CloseActivePopUpCommand.Execute(true);
            // Listeners receive the saved currency's ID after the popup has closed.
            Mediator.Instance.NotifyColleagues<int>("Financial.CurrencyRateChanged", SelectedCurrency.CurrencyID);
        }

        #endregion

        #region IsManual Rate

        /// <summary>
        /// Gets whether IsManualCommand can Execute.
        /// </summary>
        bool CanExecuteIsManualRateCommand
        {
            // Manual entry is offered only for a currency with a nonzero ID.
            get { return SelectedCurrency != null && SelectedCurrency.CurrencyID != 0; }
        }

        /// <summary>
        /// Gets the IsManualCommand, to  return IsManual Rate.
        /// </summary>
        public SimpleCommand<object, object> IsManualRateCommand { get; private set; }

        void ExecuteIsManualRateCommand()
        {
            IsManualRate = true;
        }

        #endregion

        #region StartBrowser Command

        /// <summary>
        /// Gets whether StartBrowser Command can Execute.
        /// </summary>
        bool CanExecuteStartBrowserCommand
        {
            // Always enabled; YahooURL falls back to the site's home page when no real currency is
            // selected.
            get { return true; }
        }

        /// <summary>
        /// Gets the StartBrowserCommand, to start the browser.
        /// </summary>
        public SimpleCommand<object, object> StartBrowserCommand { get; private set; }

        void ExecuteStartBrowserCommand()
        {
            try
            {
                // Hands the URL to the shell, which opens it in the default browser.
                Process.Start(new ProcessStartInfo(YahooURL));
            }
            catch (Exception ex)
            {
                // The error goes through ExceptionHelper.CheckExceptionType with GlobalException
                // before its message is shown and it is logged under the business category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtils.EventCategory.Business);
            }
        }

        #endregion

        /// <summary>
        /// Currencies - construct lazily.
        /// </summary>
        public List<DOCurrency> Currencies
        {
            get
            {
                if (_currencies == null)
                {
                    // Assigning through the setter rather than the field inserts the prompt and
                    // divider and selects the prompt.
                    Currencies = CurrentClientHelper.ClientFinancial.GetCurrencies(false);
                }
                return _currencies;
            }
            set
            {
                // Reference comparison: assigning the same list again does not insert the extra
                // entries a second time.
                if (_currencies == value)
                    return;

                _currencies = value;

                if (_currencies != null)
                {
                    // The prompt is flagged major so the non-major search below skips it; the
                    // inserts change the list that was passed in.
                    DOCurrency curr = new DOCurrency() { ShortCode = "[Please select a Currency to add]",IsMajor=true};
                    _currencies.Insert(0, curr);
                    curr = new DOCurrency() { ShortCode = "------------------------------------" };
                    // Example: after the prompt, [prompt, A(major), B(major), C] has its first
                    // non-major entry at index 3, so the divider is inserted there, giving
                    // [prompt, A, B, divider, C].
                    DOCurrency firstNonMajor = _currencies.FirstOrDefault(x => x.IsMajor == false);
                    // No divider is added when every entry is major.
                    if (firstNonMajor != null && _currencies.IndexOf(firstNonMajor) != 0)
                    {
                        _currencies.Insert(_currencies.IndexOf(firstNonMajor), curr);
                    }
                    
                    // Goes through the SelectedCurrency setter, which resets rate state and
                    // announces the change.
                    SelectedCurrency = _currencies[0];
                }

                // Notify
                NotifyPropertyChanged(_currenciesEventArgs);
            }
        }

        /// <summary>
        /// SelectedCurrency
        /// </summary>
        public DOCurrency SelectedCurrency
        {
            get
            {
                return _selectedCurrency;
            }
            set
            {
                // Reference comparison: choosing the same object again keeps the current rate and
                // starts no lookup.
                if (_selectedCurrency == value)
                    return;

                _selectedCurrency = value;

                // Outside test mode, every new selection discards any rate shown for the previous
                // one before a fresh lookup.
                if (!IsTestMode)
                {
                    IsManualRate = false;
                    ExchangeRate = 0;
                    CurrencyRate = null;

                    // Dereferences the new value, so a selection must be present here; a zero ID
                    // leaves ExchangeRate at 0 and OK disabled.
                    if (_selectedCurrency.CurrencyID != 0)
                    {
                        _bgWorker.WorkerArgument = 0d;
                        _bgWorker.RunBackgroundTask();
                    }
                }
                
                // Notify
                NotifyPropertyChanged(_selectedCurrencyEventArgs);
                // YahooURL is computed from the selection, so its change is announced here.
                NotifyPropertyChanged(_yahooURLEventArgs);
            }
        }

        /// <summary>
        /// Base Currency - construct lazily.
        /// </summary>
        public DOCurrency BaseCurrency
        {
            get
            {
                if (_baseCurrency == null)
                {
                    // Assigned through the setter so the change is announced.
                    BaseCurrency = CurrentClientHelper.ClientFinancial.GetBaseCurrency();
                }
                return _baseCurrency;
            }
            set
            {
                if (_baseCurrency == value)
                    return;

                _baseCurrency = value;

                // Notify
                NotifyPropertyChanged(_baseCurrencyEventArgs);
            }
        }

        /// <summary>
        /// IsManualRate
        /// </summary>
        public virtual bool IsManualRate
        {
            get
            {
                return _isManualRate;
            }
            set
            {
                if (_isManualRate == value)
                    return;

                _isManualRate = value;

                // Notify
                NotifyPropertyChanged(_isManualRateEventArgs);
            }
        }

        /// <summary>
        /// ExchangeRate
        /// </summary>
        public double ExchangeRate
        {
            get
            {
                return _exchangeRate;
            }
            set
            {
                if (_exchangeRate == value)
                    return;

                _exchangeRate = value;

                // Notify
                NotifyPropertyChanged(_exchangeRateEventArgs);
            }
        }

        /// <summary>
        /// ShowIndicator
        /// </summary>
        public bool ShowIndicator
        {
            get
            {
                return _showIndicator;
            }
            set
            {
                if (_showIndicator == value)
                    return;

                _showIndicator = value;

                // Notify
                NotifyPropertyChanged(_showIndicatorEventArgs);
            }
        }

        /// <summary>
        /// YahooURL
        /// </summary>
        public string YahooURL
        {
            get
            {
                // Builds the pair address from the base and selected short codes when the selected
                // ID is nonzero; reads _selectedCurrency without a null check, so Currencies must
                // have been loaded first.
                if (_selectedCurrency.CurrencyID != 0)
                    return string.Format("http://finance.yahoo.com/q?s={0}{1}=X", BaseCurrency.ShortCode, _selectedCurrency.ShortCode);
                else
                    return "http://finance.yahoo.com/";
            }
            set
            {
                if (_yahooURL == value)
                    return;

                _yahooURL = value;

                // Notify
                NotifyPropertyChanged(_yahooURLEventArgs);
            }
        }

        /// <summary>
        /// CurrencyRate
        /// </summary>
        public DOCurrencyRate CurrencyRate
        {
            get
            {
                return _currencyRate;
            }
            set
            {
                if (_currencyRate == value)
                    return;

                _currencyRate = value;

                // Notify
                NotifyPropertyChanged(_currencyRateEventArgs);
            }
        }

        /// <summary>
        /// Set to stop the SelectedCurrency setter from resetting rate state and starting a lookup.
        /// </summary>
        public bool IsTestMode
        {
            get
            {
                return _isTestMode;
            }
            set
            {
                if (_isTestMode == value)
                    return;

                _isTestMode = value;

                // Notify
                NotifyPropertyChanged(_isTestModeEventArgs);
            }
        }

        /// <summary>
        /// The only check: the selected currency must have a realised gain/loss account, and the
        /// user is told when it does not.
        /// </summary>
        private bool ValidateViewModel()
        {
            bool result = true;

            if (SelectedCurrency.RealisedGainLossAccount == null)
            {
                result = false;
                _messageBoxService.ShowInformation("A realised gain/loss account must be selected.");
            }

            return result;
        }
    }
}
