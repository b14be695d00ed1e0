/*
 * Lets a user choose which general-ledger accounts the financial and fixed-asset settings link to.
 * Each link is a bindable DOFinAccountGL property backed by a value in
 * CurrentApplicationSettingContext. The constructor loads the full GL account list once. Each
 * account property then resolves itself lazily on first read by matching the stored setting
 * against that list, and every assignment writes the chosen account's ID straight back into the
 * setting. Tax, rounding and fixed-asset links also carry a companion account-code string, and
 * blanking that string clears the linked account and its setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel that deals with FinControlLinksView functionality
    /// </summary>
    [MEFedMVVM.ViewModelLocator.ExportViewModel("FinControlLinksViewModel", true)]
    public class FinControlLinksViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Shared source list for the AccountID lookups below. The account getters query it
        /// directly, so it must be assigned before any of them is first read; the constructor does
        /// this.
        /// </summary>
        private List<DOFinAccountGL> _glAccounts;
        /// <summary>
        /// Each static PropertyChangedEventArgs is built once per type from a property lambda and
        /// reused by every NotifyPropertyChanged call for that property, so raising a notification
        /// allocates no new args. Every field pair below follows this pattern: a private backing
        /// field plus its cached args.
        /// </summary>
        public static readonly PropertyChangedEventArgs _glAccountsEventArgs = InfObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.GLAccounts);

        /// <summary>
        /// Cached selected account. Null means either no link is stored or the stored ID has not
        /// been resolved yet, and the TaxIncome getter treats both cases alike by attempting a
        /// lookup.
        /// </summary>
        private DOFinAccountGL _taxIncome;
        public static readonly PropertyChangedEventArgs _taxIncomeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxIncome);

        /// <summary>
        /// Code shown alongside TaxIncome. It is filled from the account when one is selected, and
        /// a blank value assigned here clears the selection.
        /// </summary>
        private string _taxIncomeAccountCode;
        public static readonly PropertyChangedEventArgs _taxIncomeAccountCodeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxIncomeAccountCode);

        private DOFinAccountGL _taxExpense;
        public static readonly PropertyChangedEventArgs _taxExpenseEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxExpense);

        private string _taxExpenseAccountCode;
        public static readonly PropertyChangedEventArgs _taxExpenseAccountCodeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxExpenseAccountCode);

        private DOFinAccountGL _taxPayment;
        public static readonly PropertyChangedEventArgs _taxPaymentEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxPayment);

        private string _taxPaymentAccountCode;
        public static readonly PropertyChangedEventArgs _taxPaymentAccountCodeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxPaymentAccountCode);

        private DOFinAccountGL _taxCustom;
        public static readonly PropertyChangedEventArgs _taxCustomEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxCustom);

        private string _taxCustomAccountCode;
        public static readonly PropertyChangedEventArgs _taxCustomAccountCodeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TaxCustomAccountCode);

        private DOFinAccountGL _rounding;
        public static readonly PropertyChangedEventArgs _roundingEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.Rounding);

        private string _roundingAccountCode;
        public static readonly PropertyChangedEventArgs _roundingAccountCodeEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.RoundingAccountCode);

        /// <summary>
        /// Freight, bank revaluation and the default, trade-in, customer and finance-charge links
        /// have no companion code string. They change only through their object properties.
        /// </summary>
        private DOFinAccountGL _freightOutwardObject;
        public static readonly PropertyChangedEventArgs _freightOutwardObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.FreightOutwardObject);

        private DOFinAccountGL _freightInwardObject;
        public static readonly PropertyChangedEventArgs _freightInwardObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.FreightInwardObject);

        private DOFinAccountGL _bankRevaluationObject;
        public static readonly PropertyChangedEventArgs _bankRevaluationObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.BankRevaluationObject);

        /// <summary>
        /// The fixed-asset links keep their settings as strings rather than ints. For them an empty
        /// string, not zero, marks an unset link.
        /// </summary>
        private DOFinAccountGL _adjustAssetAccount;
        public static readonly PropertyChangedEventArgs _adjustAssetAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.AdjustAssetAccount);

        private string _adjustAssetAccountCode;
        public static readonly PropertyChangedEventArgs _adjustAssetAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.AdjustAssetAccountCode);

        private DOFinAccountGL _gainOnSaleAccount;
        public static readonly PropertyChangedEventArgs _gainOnSaleAccountEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.GainOnSaleAccount);

        private string _gainOnSaleAccountCode;
        public static readonly PropertyChangedEventArgs _gainOnSaleAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.GainOnSaleAccountCode);

        private DOFinAccountGL _lossOnSaleAccount;
        public static readonly PropertyChangedEventArgs _lossOnSaleAccountEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.LossOnSaleAccount);

        private string _lossOnSaleAccountCode;
        public static readonly PropertyChangedEventArgs _lossOnSaleAccountCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetSetupViewModel>(x => x.LossOnSaleAccountCode);

        private DOFinAccountGL _defaultSalesAccountObject;
        public static readonly PropertyChangedEventArgs _defaultSalesAccountObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.DefaultSalesAccountObject);

        private DOFinAccountGL _defaultPurchasesAccountObject;
        public static readonly PropertyChangedEventArgs _defaultPurchasesAccountObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.DefaultPurchasesAccountObject);

        private DOFinAccountGL _defaultClosingStockAccountObject;
        public static readonly PropertyChangedEventArgs _defaultClosingStockAccountObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.DefaultClosingStockAccountObject);

        private DOFinAccountGL _TradeInSalesAccountObject;
        public static readonly PropertyChangedEventArgs _TradeInSalesAccountObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TradeInSalesAccountObject);

        private DOFinAccountGL _TradeInPurchasesAccountObject;
        public static readonly PropertyChangedEventArgs _TradeInPurchasesAccountObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.TradeInPurchasesAccountObject);

        private DOFinAccountGL _customerControlObject;
        public static readonly PropertyChangedEventArgs _customerControlObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.CustomerControlObject);

        private DOFinAccountGL _customerDiscountsObject;
        public static readonly PropertyChangedEventArgs _customerDiscountsObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.CustomerDiscountsObject);

        private DOFinAccountGL _financeChargesObject;
        public static readonly PropertyChangedEventArgs _financeChargesObjectEventArgs = ObservableHelper.CreateArgs<FinControlLinksViewModel>(x => x.FinanceChargesObject);

        /// <summary>
        /// FinControlLinksViewModel constructor
        /// </summary>
        public FinControlLinksViewModel()
        {
            // The handler is attached before the account list is fetched. By the time the view
            // raises ViewLoaded, GLAccounts is already populated.
            _viewAwareStatusService.ViewLoaded += new Action(_viewAwareStatusService_ViewLoaded);

            // Fetches the GL account list once, synchronously, through the financial client
            // interface. Every AccountID match in the getters searches this snapshot, so accounts
            // created elsewhere afterwards are not found unless GLAccounts is reassigned.
            GLAccounts = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccounts();
            // SetupLinks runs here once and again from OnWindowLoaded on the second view load.
            SetupLinks();
        }

        private void _viewAwareStatusService_ViewLoaded()
        {
            // Forwards to OnWindowLoaded, which counts how many times the view has loaded.
            OnWindowLoaded();
        }

        #region GL Accounts

        /// <summary>
        /// Holds available GL Accounts
        /// </summary>
        public List<DOFinAccountGL> GLAccounts
        {
            get { return _glAccounts; }
            set
            {
                // List<T> uses reference equality here. Reassigning the same list instance raises
                // nothing, and neither does changing the contents of the current list.
                if (_glAccounts == value) return;
                _glAccounts = value;
                this.NotifyPropertyChanged(_glAccountsEventArgs);
            }
        }

        #endregion

        #region TaxIncomeAccount

        /// <summary>
        /// Holds selected Tax Income Account
        /// </summary>
        public DOFinAccountGL TaxIncome
        {
            get
            {
                // Lazy resolution runs only while no account is cached and the stored ID is
                // non-zero. Example: with Financials_CtlLnkTaxIncome = 812 and a listed account
                // whose AccountID is 812, the first read assigns that account through the setter.
                // The setter fills TaxIncomeAccountCode, writes 812 back and raises change
                // notifications during the read. Later reads return the cached field.
                // SingleOrDefault throws if two listed accounts share the ID.
                if (_taxIncome == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTaxIncome != 0)
                        TaxIncome = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTaxIncome).SingleOrDefault();

                // If no listed account has the stored ID, the assignment above is null to null and
                // does nothing. The setting keeps its non-zero ID, so every later read repeats the
                // search.
                return _taxIncome;
            }
            set
            {
                // Assigning the same account again returns before any setting write or
                // notification. This guard is also what turns the getter's unmatched null
                // assignment into a no-op.
                if (_taxIncome == value)
                    return;
                else
                {
                    // The field is stored before TaxIncomeAccountCode is touched, so anything
                    // reacting to the code change already reads the new account.
                    _taxIncome = value;

                    if (_taxIncome != null)
                    {
                        // Only a non-null account pushes its code. Assigning null leaves
                        // TaxIncomeAccountCode holding its previous text.
                        TaxIncomeAccountCode = _taxIncome.AccountCode;

                        // The setting holds the AccountID, not the code. Zero is the unset marker
                        // that the getter checks before looking anything up.
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxIncome = _taxIncome.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxIncome = 0;

                    // Raised after the setting write, so listeners see the setting already
                    // updated.
                    this.NotifyPropertyChanged(_taxIncomeEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Tax Income Account Code
        /// </summary>
        public string TaxIncomeAccountCode
        {
            get { return _taxIncomeAccountCode; }
            set
            {
                // String comparison is by value, so assigning the same code text again does
                // nothing.
                if (_taxIncomeAccountCode == value) return;
                _taxIncomeAccountCode = value;

                // Null, empty or whitespace-only input clears the account, and through the
                // TaxIncome setter that resets Financials_CtlLnkTaxIncome to 0. Non-blank text is
                // only stored; this setter does not look it up to select a matching account.
                if (string.IsNullOrWhiteSpace(_taxIncomeAccountCode))
                    TaxIncome = null;

                // When the code is cleared, TaxIncome's notification is raised first and this one
                // second.
                this.NotifyPropertyChanged(_taxIncomeAccountCodeEventArgs);
            }
        }

        #endregion

        #region TaxExpenseAccount

        /// <summary>
        /// Holds selected Tax Expense Account
        /// </summary>
        public DOFinAccountGL TaxExpense
        {
            get
            {
                // Same lazy pattern as TaxIncome, keyed on Financials_CtlLnkTaxExpense. The stored
                // ID is only checked against GLAccounts when something reads this property,
                // typically the view's binding.
                if (_taxExpense == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTaxExpense != 0)
                        TaxExpense = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTaxExpense).SingleOrDefault();

                return _taxExpense;
            }
            set
            {
                // Reassigning the current account is ignored, so the setting and code are written
                // only on a real change.
                if (_taxExpense == value)
                    return; 
                else
                {
                    _taxExpense = value;

                    if (_taxExpense != null)
                    {
                        // Keeps the displayed code in step with a newly chosen account. Clearing
                        // to null does not reset it.
                        TaxExpenseAccountCode = _taxExpense.AccountCode;

                        // Writes the link immediately. This view model keeps no separate pending
                        // copy of the setting.
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxExpense = _taxExpense.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxExpense = 0;

                    this.NotifyPropertyChanged(_taxExpenseEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Tax Expense Account Code
        /// </summary>
        public string TaxExpenseAccountCode
        {
            get { return _taxExpenseAccountCode; }
            set
            {
                // Identical text is ignored, so the blank check below runs only on a real change.
                if (_taxExpenseAccountCode == value) return;
                _taxExpenseAccountCode = value;

                // A blank code is how the view removes the tax expense link; the chained setter
                // then stores 0.
                if (string.IsNullOrWhiteSpace(_taxExpenseAccountCode))
                    TaxExpense = null;

                this.NotifyPropertyChanged(_taxExpenseAccountCodeEventArgs);
            }
        }

        #endregion

        #region TaxPaymentAccount

        /// <summary>
        /// Holds selected Tax Payment Account
        /// </summary>
        public DOFinAccountGL TaxPayment
        {
            get
            {
                // Resolves Financials_CtlLnkTaxPayment against GLAccounts on first read. An ID of
                // 0 skips the lookup and leaves the property null.
                if (_taxPayment == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment != 0)
                        TaxPayment = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment).SingleOrDefault();

                return _taxPayment;
            }
            set
            {
                // The guard also absorbs the getter's null assignment when no account matches.
                if (_taxPayment == value)
                    return;
                else
                {
                    _taxPayment = value;

                    if (_taxPayment != null)
                    {
                        // The code is pushed before the setting is written, so
                        // TaxPaymentAccountCode changes first.
                        TaxPaymentAccountCode = _taxPayment.AccountCode;

                        // Stores the AccountID as the payment link. Assigning null instead stores
                        // 0.
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment = _taxPayment.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxPayment = 0;

                    this.NotifyPropertyChanged(_taxPaymentEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Tax Payment Account Code
        /// </summary>
        public string TaxPaymentAccountCode
        {
            get { return _taxPaymentAccountCode; }
            set
            {
                if (_taxPaymentAccountCode == value) return;
                _taxPaymentAccountCode = value;

                // Blank or whitespace text clears TaxPayment and with it the stored link.
                if (string.IsNullOrWhiteSpace(_taxPaymentAccountCode))
                    TaxPayment = null;

                this.NotifyPropertyChanged(_taxPaymentAccountCodeEventArgs);
            }
        }

        #endregion

        #region TaxCustomAccount

        /// <summary>
        /// Holds selected Customs Account
        /// </summary>
        public DOFinAccountGL TaxCustom
        {
            get
            {
                // Same lazy lookup for Financials_CtlLnkTaxCustom. A stored ID that no listed
                // account carries leaves the property null without changing the setting.
                if (_taxCustom == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTaxCustom != 0)
                        TaxCustom = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTaxCustom).SingleOrDefault();

                return _taxCustom;
            }
            set
            {
                if (_taxCustom == value)
                    return;
                else
                {
                    _taxCustom = value;

                    if (_taxCustom != null)
                    {
                        // Copies the account's code into TaxCustomAccountCode. That property's
                        // setter ignores non-blank values beyond storing and notifying.
                        TaxCustomAccountCode = _taxCustom.AccountCode;

                        // Persists the selection as AccountID in the shared setting context.
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxCustom = _taxCustom.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTaxCustom = 0;

                    this.NotifyPropertyChanged(_taxCustomEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Customs Account Code
        /// </summary>
        public string TaxCustomAccountCode
        {
            get { return _taxCustomAccountCode; }
            set
            {
                // Equal text returns early, so re-entering from the TaxCustom setter with the same
                // code does nothing.
                if (_taxCustomAccountCode == value)
                    return;
                else
                {
                    _taxCustomAccountCode = value;

                    // A blank code clears TaxCustom, which writes 0 to Financials_CtlLnkTaxCustom.
                    if (string.IsNullOrWhiteSpace(_taxCustomAccountCode))
                        TaxCustom = null;

                    this.NotifyPropertyChanged(_taxCustomAccountCodeEventArgs);
                }
            }
        }

        #endregion

        #region TaxRoundingAccount

        /// <summary>
        /// Holds selected Rounding Account
        /// </summary>
        public DOFinAccountGL Rounding
        {
            get
            {
                // Rounding resolves from Financials_CtlLnkRounding on first read, following the
                // tax links' pattern.
                if (_rounding == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkRounding != 0)
                        Rounding = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkRounding).SingleOrDefault();

                return _rounding;
            }
            set
            {
                if (_rounding == value)
                    return;
                else
                {
                    _rounding = value;

                    if (_rounding != null)
                    {
                        // Selecting a rounding account updates RoundingAccountCode first and then
                        // the stored link.
                        RoundingAccountCode = _rounding.AccountCode;

                        // Stores the AccountID. Assigning null instead stores 0.
                        CurrentApplicationSettingContext.Financials_CtlLnkRounding = _rounding.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkRounding = 0;

                    this.NotifyPropertyChanged(_roundingEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Rounding Account Code
        /// </summary>
        public string RoundingAccountCode
        {
            get { return _roundingAccountCode; }
            set
            {
                if (_roundingAccountCode == value) return;
                _roundingAccountCode = value;

                // Whitespace-only input counts as blank here, so it also removes the rounding
                // link.
                if (string.IsNullOrWhiteSpace(_roundingAccountCode))
                    Rounding = null;

                this.NotifyPropertyChanged(_roundingAccountCodeEventArgs);
            }
        }

        #endregion

        #region FreightOutwardAccount

        /// <summary>
        /// Holds selected Freight out account
        /// </summary>
        public DOFinAccountGL FreightOutwardObject
        {
            get
            {
                // Unlike the tax links, no code string is kept here. Resolution only caches the
                // account, and the setter writes the same ID back.
                if (_freightOutwardObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkFreightOutward != 0)
                        FreightOutwardObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkFreightOutward).SingleOrDefault();

                return _freightOutwardObject;
            }
            set
            {
                if (_freightOutwardObject == value)
                    return;
                else
                {
                    _freightOutwardObject = value;

                    // A non-null account stores its AccountID; null stores 0, the value the getter
                    // treats as unset.
                    if (_freightOutwardObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkFreightOutward = _freightOutwardObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkFreightOutward = 0;

                    this.NotifyPropertyChanged(_freightOutwardObjectEventArgs);
                }
            }
        }

        #endregion

        #region FreightInwardAccount

        /// <summary>
        /// Holds selected Freight in account
        /// </summary>
        public DOFinAccountGL FreightInwardObject
        {
            get
            {
                // Resolves Financials_CtlLnkFreightInward against the loaded list on first read.
                // An unmatched ID is retried on every read.
                if (_freightInwardObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkFreightInward != 0)
                        FreightInwardObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkFreightInward).SingleOrDefault();

                return _freightInwardObject;
            }
            set
            {
                if (_freightInwardObject == value)
                    return;
                else
                {
                    _freightInwardObject = value;

                    // Assigning the freight-in account writes its AccountID to the setting
                    // immediately.
                    if (_freightInwardObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkFreightInward = _freightInwardObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkFreightInward = 0;

                    this.NotifyPropertyChanged(_freightInwardObjectEventArgs);
                }
            }
        }

        #endregion

        #region BankRevaluationAccount

        /// <summary>
        /// Holds selected Revaluation Account
        /// </summary>
        public DOFinAccountGL BankRevaluationObject
        {
            get
            {
                // Lazy lookup for the bank revaluation link, keyed on
                // Financials_CtlLnkBankRevaluation.
                if (_bankRevaluationObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkBankRevaluation != 0)
                        BankRevaluationObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkBankRevaluation).SingleOrDefault();

                return _bankRevaluationObject;
            }
            set
            {
                if (_bankRevaluationObject == value)
                    return;
                else
                {
                    _bankRevaluationObject = value;

                    // The setting is updated before the change notification is raised.
                    if (_bankRevaluationObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkBankRevaluation = _bankRevaluationObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkBankRevaluation = 0;

                    this.NotifyPropertyChanged(_bankRevaluationObjectEventArgs);
                }
            }
        }

        #endregion


        #region _adjustAssetAccount

        /// <summary>
        /// Holds selected Adjust Asset Account
        /// </summary>
        public DOFinAccountGL AdjustAssetAccount
        {
            get
            {
                // Resolution runs only while nothing is cached and the string setting is
                // non-blank.
                if (_adjustAssetAccount == null)
                {
                    // Blank or whitespace settings skip the lookup and leave the property null.
                    if (!string.IsNullOrWhiteSpace(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID))
                    {
                        DOFinAccountGL tempAccount = null;
                        int tempAccID = 0;
                        // The stored text is tried first as an AccountID and, failing that, as an
                        // account code via the financial service. Example: "57" that parses and
                        // matches a listed AccountID 57 resolves from the list. "4100" that parses
                        // but matches no listed ID is passed to GetGLAccountByCode("4100"). Text
                        // that does not parse goes straight to GetGLAccountByCode.
                        if (int.TryParse(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID, out tempAccID))
                        {
                            // SingleOrDefault throws if two listed accounts share the parsed ID.
                            tempAccount = GLAccounts.Where(x => x.AccountID == tempAccID).SingleOrDefault();
                            // A numeric string with no matching listed ID is retried as a code
                            // through the service.
                            if (tempAccount == null)
                                tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID);
                        }
                        else
                            tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID);

                        // Goes through the setter so the code string and setting are synchronised.
                        // When tempAccount is null this is a no-op, because the field is already
                        // null.
                        AdjustAssetAccount = tempAccount;

                        // Because the setter above does nothing for null, an unresolvable setting
                        // is erased explicitly here. Later reads then skip both lookups instead of
                        // calling the service again.
                        if (tempAccount == null)
                            CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = string.Empty;
                    }
                }

                // Once resolved, the cached field is returned without consulting the setting
                // again.
                return _adjustAssetAccount;
            }
            set
            {
                // The equality guard also stops the recursion triggered by clearing the code
                // below.
                if (_adjustAssetAccount == value)
                    return;
                else
                {
                    // The field is assigned before AdjustAssetAccountCode changes, so re-entry
                    // from that setter sees the current value.
                    _adjustAssetAccount = value;
                    //if the adjust account has been specified then it can be set
                    if (_adjustAssetAccount != null)
                    {
                        // Mirrors the chosen account's code into the companion property.
                        AdjustAssetAccountCode = _adjustAssetAccount.AccountCode;

                        // Stored as AccountID text. Example: a setting "4100" resolved by code to
                        // an account with ID 57 is rewritten as "57", so later lookups match by ID
                        // in the list.
                        CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = _adjustAssetAccount.AccountID.ToString();
                    }
                    else
                    {
                        // Clearing the code re-enters AdjustAssetAccountCode, whose blank check
                        // assigns null back here. The field is already null by then, so the guard
                        // at the top of this setter returns and the recursion stops after one
                        // step.
                        AdjustAssetAccountCode = string.Empty;
                        // Empty string is this link's unset marker, matching the getter's
                        // IsNullOrWhiteSpace check.
                        CurrentApplicationSettingContext.FixedAsset_AssetAdjustGLID = string.Empty;
                    }

                    this.NotifyPropertyChanged(_adjustAssetAccountEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected Adjust Asset Account Code
        /// </summary>
        public string AdjustAssetAccountCode
        {
            get { return _adjustAssetAccountCode; }
            set
            {
                // The same code text is ignored, so the null-clearing path runs only once per
                // change.
                if (_adjustAssetAccountCode == value)
                    return;
                else
                {
                    _adjustAssetAccountCode = value;

                    // A blank code clears AdjustAssetAccount, which also empties
                    // FixedAsset_AssetAdjustGLID.
                    if (string.IsNullOrWhiteSpace(_adjustAssetAccountCode))
                        AdjustAssetAccount = null;

                    this.NotifyPropertyChanged(_adjustAssetAccountCodeEventArgs);
                }
            }
        }

        #endregion

        #region _gainOnSaleAccount

        /// <summary>
        /// Holds selected Gain On Sale Account
        /// </summary>
        public DOFinAccountGL GainOnSaleAccount
        {
            get
            {
                if (_gainOnSaleAccount == null)
                {
                    // Same string-setting resolution as AdjustAssetAccount, using
                    // FixedAsset_GainOnSaleGLID.
                    if (!string.IsNullOrWhiteSpace(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID))
                    {
                        DOFinAccountGL tempAccount = null;
                        int tempAccID = 0;
                        // Parsable text is matched by AccountID in GLAccounts first. Anything else
                        // is looked up as a code through the service.
                        if (int.TryParse(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID, out tempAccID))
                        {
                            // Only the in-memory list is searched here. The service call below
                            // happens only when this misses.
                            tempAccount = GLAccounts.Where(x => x.AccountID == tempAccID).SingleOrDefault();
                            if (tempAccount == null)
                                tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID);
                        }
                        else
                            tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID);

                        // Assigning through the setter updates GainOnSaleAccountCode and rewrites
                        // the setting as the AccountID text.
                        GainOnSaleAccount = tempAccount;

                        // Erases a setting that matched nothing by ID or by code, so the service
                        // is not queried on each read.
                        if (tempAccount == null)
                            CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = string.Empty;
                    }
                }

                return _gainOnSaleAccount;
            }
            set
            {
                if (_gainOnSaleAccount == value)
                    return;
                else
                {
                    // Stored first so the code update below sees the new account.
                    _gainOnSaleAccount = value;
                    //if the gain on sale account has been specified then it can be set
                    if (_gainOnSaleAccount != null)
                    {
                        // Copies the account code; a non-blank code does not loop back into this
                        // setter.
                        GainOnSaleAccountCode = _gainOnSaleAccount.AccountCode;

                        // After this the setting always holds the numeric ID, even if it was
                        // originally a code.
                        CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = _gainOnSaleAccount.AccountID.ToString();
                    }
                    else
                    {
                        // Emptying the code re-enters this setter with null, which the equality
                        // guard ends immediately.
                        GainOnSaleAccountCode = string.Empty;
                        CurrentApplicationSettingContext.FixedAsset_GainOnSaleGLID = string.Empty;
                    }

                    this.NotifyPropertyChanged(_gainOnSaleAccountEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected _gainOnSale Account Code
        /// </summary>
        public string GainOnSaleAccountCode
        {
            get { return _gainOnSaleAccountCode; }
            set
            {
                if (_gainOnSaleAccountCode == value)
                    return;
                else
                {
                    _gainOnSaleAccountCode = value;

                    // Blank text clears GainOnSaleAccount and the stored
                    // FixedAsset_GainOnSaleGLID.
                    if (string.IsNullOrWhiteSpace(_gainOnSaleAccountCode))
                        GainOnSaleAccount = null;

                    this.NotifyPropertyChanged(_gainOnSaleAccountCodeEventArgs);
                }
            }
        }

        #endregion

        #region _lossOnSaleAccount

        /// <summary>
        /// Holds selected Loss On Sale Account
        /// </summary>
        public DOFinAccountGL LossOnSaleAccount
        {
            get
            {
                if (_lossOnSaleAccount == null)
                {
                    // Resolves FixedAsset_LossOnSaleGLID with the same ID-then-code fallback as
                    // the other fixed-asset links.
                    if (!string.IsNullOrWhiteSpace(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID))
                    {
                        DOFinAccountGL tempAccount = null;
                        int tempAccID = 0;
                        // TryParse failing, for example on a non-numeric code, sends the text
                        // straight to GetGLAccountByCode.
                        if (int.TryParse(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID, out tempAccID))
                        {
                            tempAccount = GLAccounts.Where(x => x.AccountID == tempAccID).SingleOrDefault();
                            if (tempAccount == null)
                                tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID);
                        }
                        else
                            tempAccount = ((IBFFinancial)CurrentClientHelper.ClientFinancial).GetGLAccountByCode(CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID);

                        // A resolved account flows through the setter, so the code string and
                        // ID-form setting are written as a side effect of the read.
                        LossOnSaleAccount = tempAccount;

                        // An unresolvable value is cleared so the next read returns null at once.
                        if (tempAccount == null)
                            CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = string.Empty;
                    }
                }

                return _lossOnSaleAccount;
            }
            set
            {
                if (_lossOnSaleAccount == value)
                    return;
                else
                {
                    // Assigned before the code update, which may re-enter this setter when
                    // clearing.
                    _lossOnSaleAccount = value;
                    //if the loss on sale account has been specified then it can be set
                    if (_lossOnSaleAccount != null)
                    {
                        LossOnSaleAccountCode = _lossOnSaleAccount.AccountCode;

                        CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = _lossOnSaleAccount.AccountID.ToString();
                    }
                    else
                    {
                        // An empty code re-enters this setter with null and stops at the equality
                        // guard.
                        LossOnSaleAccountCode = string.Empty;
                        CurrentApplicationSettingContext.FixedAsset_LossOnSaleGLID = string.Empty;
                    }

                    this.NotifyPropertyChanged(_lossOnSaleAccountEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds selected _lossOnSale Account Code
        /// </summary>
        public string LossOnSaleAccountCode
        {
            get { return _lossOnSaleAccountCode; }
            set
            {
                if (_lossOnSaleAccountCode == value)
                    return;
                else
                {
                    _lossOnSaleAccountCode = value;

                    // Blank input removes the loss-on-sale link entirely, both the account and its
                    // setting.
                    if (string.IsNullOrWhiteSpace(_lossOnSaleAccountCode))
                        LossOnSaleAccount = null;

                    this.NotifyPropertyChanged(_lossOnSaleAccountCodeEventArgs);
                }
            }
        }

        #endregion

        #region DefaultSalesAccountObject

        /// <summary>
        /// Holds selected default sales account
        /// </summary>
        public DOFinAccountGL DefaultSalesAccountObject
        {
            get
            {
                // Resolves Financials_CtlLnkDefaultSales on first read. This link has no companion
                // code string, so only the setting and notification change.
                if (_defaultSalesAccountObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkDefaultSales != 0)
                        DefaultSalesAccountObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkDefaultSales).SingleOrDefault();

                return _defaultSalesAccountObject;
            }
            set
            {
                if (_defaultSalesAccountObject == value)
                    return;
                else
                {
                    _defaultSalesAccountObject = value;

                    // The AccountID becomes the stored link; null stores 0.
                    if (_defaultSalesAccountObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultSales = _defaultSalesAccountObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultSales = 0;

                    this.NotifyPropertyChanged(_defaultSalesAccountObjectEventArgs);
                }
            }
        }

        #endregion

        #region DefaultPurchasesAccountObject

        /// <summary>
        /// Holds selected Purchases account
        /// </summary>
        public DOFinAccountGL DefaultPurchasesAccountObject
        {
            get
            {
                // Lazy lookup for the default purchases link. An ID of 0 means unset and skips the
                // search.
                if (_defaultPurchasesAccountObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkDefaultPurchases != 0)
                        DefaultPurchasesAccountObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkDefaultPurchases).SingleOrDefault();

                return _defaultPurchasesAccountObject;
            }
            set
            {
                if (_defaultPurchasesAccountObject == value)
                    return;
                else
                {
                    _defaultPurchasesAccountObject = value;

                    if (_defaultPurchasesAccountObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultPurchases = _defaultPurchasesAccountObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultPurchases = 0;

                    this.NotifyPropertyChanged(_defaultPurchasesAccountObjectEventArgs);
                }
            }
        }
        
        #endregion

        #region DefaultClosingStockAccountObject

        /// <summary>
        /// Holds selected stock account
        /// </summary>
        public DOFinAccountGL DefaultClosingStockAccountObject
        {
            get
            {
                // Resolves the closing stock link from Financials_CtlLnkDefaultClosingStock the
                // first time it is read.
                if (_defaultClosingStockAccountObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkDefaultClosingStock != 0)
                        DefaultClosingStockAccountObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkDefaultClosingStock).SingleOrDefault();

                return _defaultClosingStockAccountObject;
            }
            set
            {
                if (_defaultClosingStockAccountObject == value)
                    return;
                else
                {
                    _defaultClosingStockAccountObject = value;

                    if (_defaultClosingStockAccountObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultClosingStock = _defaultClosingStockAccountObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkDefaultClosingStock = 0;

                    this.NotifyPropertyChanged(_defaultClosingStockAccountObjectEventArgs);
                }
            }
        }

        #endregion

        #region TradeInSalesAccountObject

        /// <summary>
        /// Holds selected TradeIn Sales account
        /// </summary>
        public DOFinAccountGL TradeInSalesAccountObject
        {
            get
            {
                // Trade-in sales follows the same lazy pattern. An unmatched stored ID leaves the
                // property null and is retried on each read.
                if (_TradeInSalesAccountObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTradeInSales != 0)
                        TradeInSalesAccountObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTradeInSales).SingleOrDefault();

                return _TradeInSalesAccountObject;
            }
            set
            {
                if (_TradeInSalesAccountObject == value)
                    return;
                else
                {
                    _TradeInSalesAccountObject = value;

                    if (_TradeInSalesAccountObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkTradeInSales = _TradeInSalesAccountObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTradeInSales = 0;

                    this.NotifyPropertyChanged(_TradeInSalesAccountObjectEventArgs);
                }
            }
        }
        
        #endregion

        #region TradeInPurchasesAccountObject

        /// <summary>
        /// Holds selected TradeIn Purchases account
        /// </summary>
        public DOFinAccountGL TradeInPurchasesAccountObject
        {
            get
            {
                // Trade-in purchases resolves from Financials_CtlLnkTradeInPurchases against the
                // loaded list.
                if (_TradeInPurchasesAccountObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkTradeInPurchases != 0)
                        TradeInPurchasesAccountObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkTradeInPurchases).SingleOrDefault();

                return _TradeInPurchasesAccountObject;
            }
            set
            {
                if (_TradeInPurchasesAccountObject == value)
                    return;
                else
                {
                    _TradeInPurchasesAccountObject = value;

                    if (_TradeInPurchasesAccountObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkTradeInPurchases = _TradeInPurchasesAccountObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkTradeInPurchases = 0;

                    this.NotifyPropertyChanged(_TradeInPurchasesAccountObjectEventArgs);
                }
            }
        }
        
        #endregion

        #region CustomerControlObject

        /// <summary>
        /// Holds selected customer control account
        /// </summary>
        public DOFinAccountGL CustomerControlObject
        {
            get
            {
                // Lazy lookup of the customer control account by its stored AccountID.
                if (_customerControlObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkCustomerControl != 0)
                        CustomerControlObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkCustomerControl).SingleOrDefault();

                return _customerControlObject;
            }
            set
            {
                if (_customerControlObject == value)
                    return;
                else
                {
                    _customerControlObject = value;

                    if (_customerControlObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkCustomerControl = _customerControlObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkCustomerControl = 0;

                    this.NotifyPropertyChanged(_customerControlObjectEventArgs);
                }
            }
        }

        #endregion

        #region CustomerDiscountsObject

        /// <summary>
        /// Holds selected customer discounts account
        /// </summary>
        public DOFinAccountGL CustomerDiscountsObject
        {
            get
            {
                // Resolves the customer discounts link on first read. The setter then writes back
                // the same ID, a no-op change to the setting.
                if (_customerDiscountsObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkCustomerDiscounts != 0)
                        CustomerDiscountsObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkCustomerDiscounts).SingleOrDefault();

                return _customerDiscountsObject;
            }
            set
            {
                if (_customerDiscountsObject == value)
                    return;
                else
                {
                    _customerDiscountsObject = value;

                    if (_customerDiscountsObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkCustomerDiscounts = _customerDiscountsObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkCustomerDiscounts = 0;

                    this.NotifyPropertyChanged(_customerDiscountsObjectEventArgs);
                }
            }
        }
        
        #endregion

        #region FinanceChargesObject

        /// <summary>
        /// Holds selected finance charges account
        /// </summary>
        public DOFinAccountGL FinanceChargesObject
        {
            get
            {
                // Lazy lookup for the finance charges link, keyed on
                // Financials_CtlLnkFinanceCharges.
                if (_financeChargesObject == null)
                    if (CurrentApplicationSettingContext.Financials_CtlLnkFinanceCharges != 0)
                        FinanceChargesObject = GLAccounts.Where(x => x.AccountID == CurrentApplicationSettingContext.Financials_CtlLnkFinanceCharges).SingleOrDefault();

                return _financeChargesObject;
            }
            set
            {
                if (_financeChargesObject == value)
                    return;
                else
                {
                    _financeChargesObject = value;

                    // Selecting an account stores its AccountID; clearing to null stores 0.
                    if (_financeChargesObject != null)
                    {
                        CurrentApplicationSettingContext.Financials_CtlLnkFinanceCharges = _financeChargesObject.AccountID;
                    }
                    else
                        CurrentApplicationSettingContext.Financials_CtlLnkFinanceCharges = 0;

                    // Notification follows the setting write, as in every account setter here.
                    this.NotifyPropertyChanged(_financeChargesObjectEventArgs);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Private method to setup links
        /// </summary>
        private void SetupLinks()
        {
        }

        /// <summary>
        /// Counts ViewLoaded events for this instance and is never reset.
        /// </summary>
        private int loadCount;
        /// <summary>
        /// Method called once the Window has loaded
        /// </summary>
        private void OnWindowLoaded()
        {
            loadCount++;
            // SetupLinks reruns only when the count is exactly two. The first load and any later
            // load skip it.
            if (loadCount == 2)
                SetupLinks();
        }

        #endregion
    }
}
