/*
 * Drives a popup for editing one currency's exchange rate against the base currency. The rate can
 * be typed in, or fetched online by a background task that shows a busy indicator for at least
 * about a second. OK saves the rate through the client financial service. Assigning CurrencyRate
 * is the entry point: it copies the rate and manual flag into the view model's own properties and
 * builds the background task, so it must happen before GetLatestRateCommand runs. Typing a rate
 * marks it manual and a fetched rate clears that flag; OK writes the rate, the flag and a
 * confirmed mark back onto the record before saving and closing.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.BFProxy;
using Infusion.BFClient;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using System.ComponentModel;
using System.Diagnostics;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Helpers;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View Model for the Edit Currency Rate View
    /// </summary>
    [ExportViewModel("EditCurrencyRateViewModel", true)]
    public class EditCurrencyRateViewModel : InfEditableValidatingViewModelBase
    {

        #region Data

        /// <summary>
        /// SetupBackgroundWorker creates this each time CurrencyRate changes. The work body ignores
        /// its double argument and reads both currencies from the view model instead.
        /// </summary>
        private BackgroundTaskManager<double, double> _bgWorker;
        /// <summary>
        /// Started when a fetch begins. Its Elapsed event sets _sufficientTimeElapsed, so this
        /// timer and that field together tell the work body whether one second has passed.
        /// </summary>
        private Timer _timer;
        private bool _sufficientTimeElapsed;
        /// <summary>
        /// Holds the message of the exception from the last failed fetch. The work body writes it
        /// and the completion callback reads it when the result is NaN.
        /// </summary>
        private string _refusal;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public EditCurrencyRateViewModel()
        {
            DisplayName = "Edit Currency Rate";

            //Initialise commands
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            GetLatestRateCommand = new SimpleCommand<object, object>(x => CanExecuteGetLatestRateCommand, x => ExecuteGetLatestRateCommand());
            StartBrowserCommand = new SimpleCommand<object, object>(x => CanExecuteStartBrowserCommand, x => ExecuteStartBrowserCommand());


            // set the http request timer interval and trigger event when elapsed
            _timer = new Timer(1000);
            //Make sure we are not adding the event handler more than once
            _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);

        }

        #endregion

        #region SimpleCommands And Methods

        #region OKCommand
        private bool CanExecuteOKCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> OKCommand { get; private set; }
        private void ExecuteOKCommand()
        {
            // Validation only checks that the currency has a realised gain/loss account. On
            // failure a message has already been shown and nothing is saved.
            if (!ValidateViewModel())
                return;

            // The manual flag lives on the view model while editing, because both typing a rate
            // and fetching one change only the view model's IsManual. It is copied onto the record
            // only here.
            CurrencyRate.IsManual = IsManual;
            CurrencyRate.IsConfirmed = true;
            CurrencyRate.UnitPerBase = ExchangeRate;

            // The chosen account object can differ from the stored ID after editing. In that case
            // the currency is saved first so its ID matches before the rate is saved.
            if (CurrencyRate.Currency.RealisedGainLossAccount != null && CurrencyRate.Currency.RealisedGainLossAccountID != CurrencyRate.Currency.RealisedGainLossAccount.AccountID)
            {
                CurrencyRate.Currency.RealisedGainLossAccountID = CurrencyRate.Currency.RealisedGainLossAccount.AccountID;
                CurrentClientHelper.ClientFinancial.SaveCurrency(CurrencyRate.Currency);
            }

            CurrentClientHelper.ClientFinancial.SaveCurrencyRate(CurrencyRate);
            // The popup closes with true only after both saves have returned. An exception from
            // either save leaves the popup open, because this method has no catch.
            CloseActivePopUpCommand.Execute(true);
        }
        #endregion
        #region StartBrowserCommand
        private bool CanExecuteStartBrowserCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> StartBrowserCommand { get; private set; }
        private void ExecuteStartBrowserCommand()
        {
            try
            {
                // YahooURL is rebuilt from the current currency codes on every read, so the page
                // opened always matches the currencies shown.
                ProcessStartInfo yahooFinanceURL = new ProcessStartInfo(YahooURL);
                Process.Start(yahooFinanceURL);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion
        #region GetLatestRateCommand
        private bool CanExecuteGetLatestRateCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> GetLatestRateCommand { get; private set; }
        private void ExecuteGetLatestRateCommand()
        {
            try
            {
                // The work body ignores this argument. _bgWorker exists only after CurrencyRate
                // has been assigned.
                _bgWorker.WorkerArgument = 0d;
                _bgWorker.RunBackgroundTask();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("GetLatestRateCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion
        #endregion

        #region Public Properties
        /// <summary>
        /// Base Currency
        /// </summary>
        public DOCurrency BaseCurrency
        {
            get
            {
                // Loads lazily through the setter on first read, so bindings are notified. If the
                // service returns null, the lookup repeats on every read.
                if (_baseCurrency == null)
                    BaseCurrency = CurrentClientHelper.ClientFinancial.GetBaseCurrency();
                return _baseCurrency;
            }
            set
            {
                if (_baseCurrency == value)
                    return;

                _baseCurrency = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_baseCurrencyEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _baseCurrencyEventArgs = ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.BaseCurrency);
        private DOCurrency _baseCurrency;

        /// <summary>
        /// Exchange Rate
        /// </summary>
        public double ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                if (_exchangeRate == value)
                    return;

                _exchangeRate = value;
                // Any real change marks the rate as manual, so code that stores a fetched rate
                // must clear IsManual after setting ExchangeRate, not before. Setting the same
                // value leaves the flag untouched.
                IsManual = true;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_exchangeRateEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _exchangeRateEventArgs = ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.ExchangeRate);
        private double _exchangeRate;

        /// <summary>
        /// For showing to user indicator for rate being retrieved
        /// from Yahoo
        /// </summary>
        public bool ShowIndicator
        {
            get { return _showIndicator; }
            set
            {
                if (_showIndicator == value)
                    return;

                _showIndicator = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_showIndicatorEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showIndicatorEventArgs = ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.ShowIndicator);
        private bool _showIndicator;

        /// <summary>
        /// Yahoo URL
        /// </summary>
        public string YahooURL
        {
            get
            {
                // The getter ignores _yahooURL and builds the query from the base and target short
                // codes. For example, base GBP and currency USD give the symbol GBPUSD=X.
                return String.Format("http://finance.yahoo.com/q?s={0}{1}=X", BaseCurrency.ShortCode, CurrencyRate.Currency.ShortCode);
            }
            set
            {
                if (_yahooURL == value)
                    return;

                _yahooURL = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_yahooURLEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _yahooURLEventArgs = ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.YahooURL);
        private string _yahooURL;

        /// <summary>
        /// Currency Rate
        /// </summary>
        public DOCurrencyRate CurrencyRate
        {
            get { return _currencyRate; }
            set
            {
                if (_currencyRate == value)
                    return;

                _currencyRate = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_currencyRateEventArgs);

                // ExchangeRate's setter sets IsManual to true, so IsManual is restored from the
                // record afterwards. The background task is then rebuilt for the new record.
                ExchangeRate = CurrencyRate.UnitPerBase;
                IsManual = CurrencyRate.IsManual;
                SetupBackgroundWorker();
            }
        }
        public static readonly PropertyChangedEventArgs _currencyRateEventArgs = ObservableHelper.CreateArgs<AddEditCurrencyViewModel>(x => x.CurrencyRate);
        private DOCurrencyRate _currencyRate;

        /// <summary>
        /// Is rate manual or retrieved from Yahoo
        /// </summary>
        public bool IsManual
        {
            get { return _isManual; }
            set
            {
                if (_isManual == value)
                    return;

                _isManual = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_isManualEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _isManualEventArgs = InfObservableHelper.CreateArgs<EditCurrencyRateViewModel>(x => x.IsManual);
        private bool _isManual;
        #endregion

        #region Private Methods

        /// <summary>
        /// Validate the View Model
        /// </summary>
        /// <returns>True if valid, False otherwise</returns>
        private bool ValidateViewModel()
        {
            bool isValid = true;

            // Only the gain/loss account is checked, so any rate value, including zero, passes.
            if (CurrencyRate.Currency.RealisedGainLossAccount == null)
            {
                isValid = false;
                _messageBoxService.ShowInformation("A realised gain/loss account must be selected.");
            }

            return isValid;
        }

        /// <summary>
        /// Setup the Background worker to retrieve the rate from Yahoo
        /// </summary>
        private void SetupBackgroundWorker()
        {
            // The first delegate does the fetch and returns the rate, or NaN on failure. The
            // second delegate receives that value and updates the view.
            _bgWorker = new BackgroundTaskManager<double, double>((args) =>
            {
                // Retrieval in progress so show the indicator, start the timer and retrieve the rate
                ShowIndicator = true;
                // The timer runs alongside the fetch so that a fast reply can be held back,
                // keeping the indicator visible.
                _timer.Start();
                double result;
                try
                {
                    result = GlobalFunctions.GetLatestYahooExchangeRate(BaseCurrency.ShortCode, CurrencyRate.Currency.ShortCode);
                }
                catch (Exception ex)
                {
                    // Refused: keep the reason to show, and the rate as it is
                    _timer.Stop();
                    _refusal = ex.Message;
                    // NaN signals failure to the completion callback. ExchangeRate and IsManual
                    // stay as they were.
                    return double.NaN;
                }
                // sleep if the timer interval has not yet elapsed
                if (!_sufficientTimeElapsed)
                {
                    // This sleeps a full second, not the remainder. A reply after 300 ms keeps the
                    // indicator up for about 1.3 seconds, while a reply after 1.5 s is returned at
                    // once.
                    Thread.Sleep(1000);
                }
                _timer.Stop();
                _timer.Close();
                // The closed timer is replaced with a fresh one wired to the same handler, and the
                // flag is reset, so the next fetch starts its own one-second count.
                _timer = new Timer(1000);
                _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                _sufficientTimeElapsed = false;
                return result;

            },
             (result) =>
             {
                 // NaN comes only from the catch in the work body, so _refusal holds that
                 // failure's message.
                 if (double.IsNaN(result))
                 {
                     ShowIndicator = false;
                     _messageBoxService.ShowError(_refusal);
                     return;
                 }
                 // Retrieval complete so update exchange rate, clear the manual flag
                 // and cancel the indicator
                 ExchangeRate = result;
                 // This must follow the ExchangeRate assignment, because that setter sets IsManual
                 // to true.
                 IsManual = false;
                 ShowIndicator = false;
             });
        }

        /// <summary>
        /// Elapsed Time Interval
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing
            // object is set. The flag set here is read by the work body after the fetch returns.
            _sufficientTimeElapsed = true;
        }
 
        #endregion

    }
}
