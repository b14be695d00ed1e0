/*
 * Lets the user choose the base currency from the major currencies and, after a yes/no
 * confirmation, stores its ID in the application settings and has the general ledger accounts
 * updated to it. Loading Currencies inserts a prompt entry at index 0 and selects it, and both OK
 * and IsValid stay false while that prompt is selected. After saving, the popup closes only when
 * IsInitialSetup is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Common;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Base Currency View Model.
    /// </summary>
    [ExportViewModel("BaseCurrencyViewModel", true)]
    public class BaseCurrencyViewModel : InfEditableValidatingViewModelBase, ISetupViewModel
    {
        #region Private Member Variables
        
        /// <summary>
        /// When true, OK saves the base currency without closing the popup.
        /// </summary>
        private Boolean _isInitialSetup;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _isInitialSetupEventArgs =
          ObservableHelper.CreateArgs<BaseCurrencyViewModel>(x => x.IsInitialSetup);

        /// <summary>
        /// Major currencies plus the prompt at index 0; CanExecuteOKCommand and IsValid compare the
        /// selection against that entry.
        /// </summary>
        private List<DOCurrency> _currencies;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currenciesEventArgs =
          ObservableHelper.CreateArgs<BaseCurrencyViewModel>(x => x.Currencies);

        /// <summary>
        /// Starts as the prompt entry once Currencies loads.
        /// </summary>
        private DOCurrency _selectedCurrency;
        /// <summary>
        /// Backing field to store EventArgs instance for reuse.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCurrencyEventArgs =
          ObservableHelper.CreateArgs<BaseCurrencyViewModel>(x => x.SelectedCurrency);

        #endregion

        #region Constructor
        
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public BaseCurrencyViewModel()
        {
            DisplayName = "Setup Base Currency";

            // Command to OK / Save Base Currency
            OKCommand = new SimpleCommand<object, object>(
              x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }

        #endregion

        #region OKCommand

        /// <summary>
        /// Gets whether OK Command can Execute.
        /// </summary>
        bool CanExecuteOKCommand
        {
            // Reference comparison with the prompt at index 0; indexes _currencies directly, so
            // Currencies must have been loaded first.
            get { return _selectedCurrency != null && !(SelectedCurrency == _currencies[0]); }
        }

        /// <summary>
        /// Gets or sets the OKCommand, to Save the Base Currency.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; set; }

        void ExecuteOKCommand()
        {
            // Asks the user to confirm, naming the currency's short code and display name; any
            // answer other than Yes changes nothing.
            CustomDialogResults result = _messageBoxService.ShowYesNo(String.Format("Are you sure you wish to set '{0} {1}' as your base currency?", SelectedCurrency.ShortCode, SelectedCurrency.DisplayName), CustomDialogIcons.Question);

            if (result == CustomDialogResults.Yes)
            {
                // Store in App Settings variable
                CurrentApplicationSettingContext.System_BaseCurrency = SelectedCurrency.CurrencyID;
                
                // The setting is written first, then the general ledger accounts are updated to
                // the same currency ID.
                CurrentClientHelper.ClientFinancial.UpdateGLAccountsCurrencies(SelectedCurrency.CurrencyID);

                // close
                if (!IsInitialSetup)
                    CloseActivePopUpCommand.Execute(true);
            }
        }

        #endregion

        /// <summary>
        /// IsInitialSetup
        /// </summary>
        public Boolean IsInitialSetup
        {
            get
            {
                return _isInitialSetup;
            }
            set
            {
                if (_isInitialSetup == value)
                    return;

                _isInitialSetup = value;

                // Notify
                NotifyPropertyChanged(_isInitialSetupEventArgs);
            }
        }
        
        /// <summary>
        /// Currencies - construct lazily.
        /// </summary>
        public List<DOCurrency> Currencies
        {
            get
            {
                if (_currencies == null)
                {
                    // Assigned through the setter so the prompt is inserted and selected.
                    Currencies = CurrentClientHelper.ClientFinancial.GetMajorCurrencies();
                }
                return _currencies;
            }
            set
            {
                if (_currencies == value)
                    return;

                _currencies = value;

                if (_currencies != null)
                {
                    DOCurrency curr = new DOCurrency(){ShortCode="[Please select a Base Currency]"};
                    // The insert changes the list returned by the financial client.
                    _currencies.Insert(0, curr);
                    // Starting on the prompt keeps OK disabled until a real currency is picked.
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
                if (_selectedCurrency == value)
                    return;

                // No side effects beyond the notification, unlike the add-currency screen.
                _selectedCurrency = value;

                // Notify
                NotifyPropertyChanged(_selectedCurrencyEventArgs);
            }
        }

        /// <summary>
        /// Returns True if valid.
        /// </summary>
        public override Boolean IsValid
        {
            get
            {
                // Same test as CanExecuteOKCommand, so validation and the command's state agree.
                return _selectedCurrency != null && !(SelectedCurrency == _currencies[0]);
            }
        }
        
    }
}
