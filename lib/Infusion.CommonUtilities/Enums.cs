namespace Infusion.CommonUtilities
{
    /// <summary>The part of the program that an event or exception is logged under.</summary>
    public enum EventCategory
    {
        Unknown,
        AccessDeniedAndExceptionError,
        Admin,
        AdministrationScreen,
        Application,
        ApplicationError,
        ApplicationExceptions,
        ApplicationGeneral,
        ApplicationLogicErrors,
        AuditComponentUI,
        BF,
        BFClient,
        BFInfusion,
        BackupAndRestore,
        BudgetBuilder,
        Business,
        BusinessLogic,
        BusinessRuleError,
        CSM,
        Cashbook,
        Client,
        ClientError,
        ClientException,
        ClientGlobal,
        ClientServices,
        Client_Exception,
        CommandExecute,
        Common,
        Configuration,
        Critical,
        CriticalEvent,
        Custom,
        Customers,
        DAL,
        Data,
        DataAccess,
        DataAccessSqlLayer,
        DataBinding,
        DataError,
        Database,
        DatabaseUpdate,
        Default,
        Depreciation,
        ERR,
        Edit,
        EditMode,
        Error,
        Exception,
        Exceptions,
        Exit,
        ExportUtil,
        FinanceGeneral,
        Financial,
        Financials,
        Frontend,
        GADEV,
        GUI,
        General,
        GeneralAudit,
        GeneralUI,
        GlobalException,
        GlobalExceptions,
        Handled,
        HandledByUI,
        IFC,
        ImportUtil,
        InfRepository,
        InformationalOnly,
        Internal,
        LocksRelation,
        Logic,
        MethodException,
        Module_Specific_Event,
        Other,
        Popup,
        PrimaryFunction,
        ProcessingError,
        ProgramFault,
        RecordsAccess,
        RigidSQLPlate,
        SHARED,
        SQLException,
        Shell,
        Silent,
        Staff,
        StaffModule,
        Startup,
        System,
        SystemConfig,
        Tax,
        Technical,
        UI,
        UIAction,
        UIActions,
        UICtrl,
        UIException,
        UIFault,
        UI_Exception,
        Uncategorized,
        Unexpected,
        Unhandled,
        UnhandledException,
        UnhandledGeneral,
        User,
        UserInterface,
        UserInterfaceException,
        View,
        ViewModel,
        Viewmodel,
        Warning,
        WindowsForm,
        ERR1000_General,
        IFC1000,
        GADEV1
    }

    /// <summary>The module a screen belongs to.</summary>
    public enum InfusionModules
    {
        None,
        Staff,  // the value of InfusionEntity.Staff: the staff setup's custom fields cast the one to the other
        Admin,
        Common,
        DealerAdmin,
        Dispensary,
        FinancialCOA,
        FixedAsset,
        Main,
        Products,
        STAFF,
        Store
    }

    /// <summary>The kind of a toast notification.</summary>
    public enum NotificationType
    {
        News,
        Important,
        Update,
        Info,
        Attention
    }

    /// <summary>A move through a list of entities.</summary>
    public enum EntityNavigation
    {
        First,
        Previous,
        Next,
        Last,
        FIRST = First,
        PREVIOUS = Previous,
        NEXT = Next,
        LAST = Last
    }

    /// <summary>The kind of record that notes, documents, custom fields and the like belong to.</summary>
    public enum InfusionEntity
    {
        None,
        Staff,
        FixedAsset,
        FA,
        Product,
        Dispensary,
        Store,
        Payroll,
        Accounting,
        Sales,
        Customer,
        Employer,
        UnitInfusionType,
        eCompany,
        eStore,
        eProduct,
        eEftSupplier,
        eAsset,
        eAssetLoc,
        eAssetClass,
        eFinanceGlAccount,
        InvoiceInternal,
        SupplierContact,
        FixedAssetType,
        FixedAssetLocation,
        FinancialAccount,
        DOProductTransaction,
        Common,
        Invoice,
        CustomerTransaction,
        ProductTransactionLine,
        STAFF = Staff,
        DOProduct = Product,
        LocationProduct = DOProductTransaction,
        AuditArea = DOProductTransaction,
        CUST = Customer,
        ProductTransaction = DOProductTransaction
    }

    /// <summary>The kind of a file kept by the server for an entity.</summary>
    public enum ResourceType
    {
        Image,
        Signature,
        ResourceDocument
    }

    /// <summary>The kind of an event written to the server's event log.</summary>
    public enum EventLogEntryTypeInfusion
    {
        Information,
        Backup,
        Success,
        Failure,
        FailureAudit,
        Warning,
        SuccessAudit,
        Error,
        SecurityWarning,
        AuditSuccess,
        AuditError
    }

    /// <summary>A collection of the lookups kept by the program itself.</summary>
    public enum LookupInternal
    {
        ModuleRelatedInternalLookups,
        CustomerEmailContactTypes,
        Financials_TaxBasisType,
        Modules,
        BuilderCustomerDisplayType,
        BuilderOurDisplayType,
        CustomerContractRateType,
        CustomerContractRateTypeLookup,
        CustomerFinanceCharges,
        CustomerInvoiceEmailLayout,
        CustomerInvoiceLayout,
        CustomerPackingSlipLayout,
        CustomerPaymentTypes,
        CustomerQuoteEmailLayout,
        CustomerQuoteLayout,
        CustomerStatementEmailLayout,
        ProductPricingRoundingLevel,
        SalesTypes,
        ProductCostingType,
        DecimalPlaces,
        ProductQuantityHandlingType,
        AssetDepreciationMethod,
        Depreciation,
        RollbackCapLimit,
        RollbackFrequency,
        modLockoutDate,
        Email_Link_Types,
        CashbookImportAssignedType,
        CPCStatement,
        BuilderTradeInSalesType,
        CustEditorPriority,
        FinReversalType,
        DirectDebitCustomerDisplayTypes,
        DirectDebitOurDisplayTypes,
        Tax_Return_Frequencies,
        FixedAssetExportType,
        FixedAssetPaymentFrequency,
        FixedAssetServiceFrequency,
        Financial_BudgetCategories,
        StaffDisplayTypes,
        FixedAssetDisplayTypes,
        FinancialsDisplayTypes,
        ProductsHeaderDisplayTypes,
        DOFinAccountGLfinObjectType,
        DOFinAccountGLaccountType,
        DOFinAccountBankBankAccountType,
        RoundToLevel,
        ProductLabelScheduleType,
        DataConverter,
        CustomerRecurringPeriodType,
        InvoiceStatus,
        PaymentTypes = CustomerPaymentTypes,
        FinAccountType = DOFinAccountGLaccountType,
        AccountTypes = DOFinAccountGLaccountType,
        Recurring = CustomerRecurringPeriodType,
        ImportExportDataTypes = 3012
    }

    /// <summary>A collection of the lookups that users maintain.</summary>
    public enum LookupExternal
    {
        CustomerEmailLinks,
        BudgetLookupType,
        SourceLookupType,
        CaptureById,
        CustomerAddress,
        CustomerAddressType,
        CustomerCustomerType,
        CustomerMarketingType,
        CustomerPrintOrder,
        LabelLayout,
        CustomerGroup,
        CustomerRegion,
        ProductPricingTableMember,
        ProductPricingLevel,
        ltCostCentre,
        Depreciation,
        Branches,
        PRODUCT__LAST_SELECTED_SERIAL_NUMBER,
        BankingGroupings,
        BankingMethods,
        PayType,
        DefaultDepartment,
        AccountingEntity,
        StatementPrintOrder,
        ProductPriceLevelEndPrice,
        QuoteStatus,
        Warranty,
        InsuranceType,
        Insurance,
        Finance,
        PaymentType,
        BranchList = Branches,
        CLICSubDivision = Branches,
        PaymentGroup = BankingGroupings,
        Financial_Banking_Methods = BankingMethods,
        AccountListPaymentMethods = BankingMethods,
        PaymentMethods = BankingMethods,
        CustomerType = CustomerCustomerType,
        Customer_Type = CustomerCustomerType,
        Department = ltCostCentre,
        StaffDepartments = ltCostCentre,
        Dept = ltCostCentre,
        FinancialBranch = Branches,
        FinancialBudgetType = BudgetLookupType,
        CustomerTypes = CustomerCustomerType,
        MarketingTypes = CustomerMarketingType,
        Financial_AccountBudgetsAvailable = BudgetLookupType,
        Financial_BranchesActive = Branches,
        BudgetTypes = BudgetLookupType,
        CustomerQuoteStatus = QuoteStatus,
        CustomerTypeV2 = CustomerCustomerType,
        MarketingType = CustomerMarketingType,
        DbfBaPaymentMeth = BankingMethods,
        PaymentMethod = BankingMethods,
        Branch = Branches
    }

    /// <summary>The kind of an SMS message template.</summary>
    public enum TemplateTypes
    {
        None,
        Invoice,
        Quote,
        Statement
    }

    /// <summary>The kind of document an e-mail is sent for.</summary>
    public enum EmailLinkTypes
    {
        INVOICE = 1,
        ACCOUNT_STATEMENT,
        QUOTE,
        RECEIPT,
        PACKING_SLIP,
        REMITTANCE_ADVICE,
        PURCHASE_ORDER,
        LETTERS,
        Common = INVOICE
    }

    /// <summary>Which of a contact's e-mail addresses is used.</summary>
    public enum EmailToUse
    {
        Personal,
        Business
    }

    /// <summary>The kind of record that an associated contact belongs to.</summary>
    public enum AssociatedContactType
    {
        Customer,
        Agency,
        Supplier,
        Staff,
        CustomerDeliveryAddress,
        DeliveryAddress = CustomerDeliveryAddress,
        CustomerContact = Customer,
        CustomerContactDetail = CustomerDeliveryAddress,
        Customer_Integrator = CustomerDeliveryAddress
    }

    /// <summary>The kind of value a custom field holds.</summary>
    public enum CustomFieldType
    {
        Text,
        Lookup
    }

    /// <summary>The kind of program that logs in to the server.</summary>
    public enum ApplicationType
    {
        BFInfusion
    }

    /// <summary>The basis tax is accounted on; its values are the Members of the Financials_TaxBasisType lookup (None: not set yet).</summary>
    public enum TaxBasisType
    {
        None
    }

    /// <summary>The kind of a report: which list of reports it is shown in.</summary>
    public enum ReportType
    {
        Custom,
        Company,
        StaffGeneral,
        Asset,
        AssetLabel,
        FixedAssetLabel,
        FixedAssetLabels,
        FinancialAdvance,
        FinancialStandard,
        FinancialNormal,
        FinancialSimple,
        MoneyCashBook,
        DailyBankingReport,
        Money,
        AdminAudit,
        ProductStocktake,
        ProductStandard,
        ProductAudit,
        ProductLabel,
        ProductLabels,
        InventoryLabels,
        CustomerStandard,
        CustomerSalesAnalysis,
        CustomerAudit,
        CustomerLabel,
        CustomerLabels,
        AddressLabels,
        Finanical,
        AuditEventReport,
        CashbookCloseOff,
        FinancialMyob2Import,
        Sale,
        Customer,
        CustomerStatementRecord,
        CustomerTaxInvoice,
        CustomerFinanceChargeReport,
        CustomerCreditManagement,
        SalesPurchaseReport,
        FixedAssetReconcile,
        BankRec = 7000,
        CueReport,
        FAAMNExportJournals,
        Dynamic,
        CustomerPaymentReceipt,
        Staff = StaffGeneral,
        StaffReports = StaffGeneral,
        FixedAsset = Asset,
        FixedAssetsReports = Asset,
        Products = ProductStandard,
        Stocktake = ProductStocktake,
        Customers = CustomerStandard,
        Financials = FinancialNormal,
        FinancialsBalanceSheet = FinancialStandard,
        FinancialsProfitAndLoss = FinancialAdvance,
        Cashbook = Money,
        CashbookGST = MoneyCashBook,
        EmailInvoices = CustomerPaymentReceipt,
        Team32Report = CustomerTaxInvoice
    }

    /// <summary>Which of a report's parameters its parameter panel shows.</summary>
    public enum ReportParameterDisplayType
    {
        Default,
        Full,
        Condensed,
        Label,
        LabelCustomer
    }

    /// <summary>How a report parameter is given.</summary>
    public enum ReportParameterType
    {
        Input,
        ReportInput,
        From,
        System,
        Header,
        SQLQueryParameter,
        IntMulti,
        Default,
        None,
        SearchCriteria,
        UserParameter,
        Hidden,
        Normal,
        InputParameter = Input,
        ListReportCriteria = UserParameter
    }

    /// <summary>The kind of value a report parameter holds.</summary>
    public enum ReportDataType
    {
        String,
        TextValue,
        LookupString,
        Int,
        Integer,
        NumericValue,
        System,
        None,
        Bool,
        Varchar = String
    }

    /// <summary>Where a report is exported to.</summary>
    public enum ReportExportType
    {
        Email,
        Email_All
    }

    /// <summary>The entity a lookup parameter looks up.</summary>
    public enum LookupType
    {
        Product
    }

    /// <summary>The title of a person.</summary>
    public enum PartyTitle
    {
        None,
        Mr,
        Mrs,
        Miss,
        Ms,
        Dr
    }

    /// <summary>The kind of a phone number, which decides its input mask.</summary>
    public enum PhoneType
    {
        Home,
        Mobile,
        BusinessLand,
        Fax
    }

    /// <summary>The lookup grid a screen shows for picking an entity.</summary>
    public enum LookupGridType
    {
        ProductLookup,
        ProductTypeLookup,
        ProductGroupLookup,
        ProductSubGroupLookup,
        Journal,
        StaffLookup,
        FixedAssetLookup,
        CustomerLookup,
        FixedAssetLookupGridForDuplicate,
        FixedAssetReconciliationTransferLookupGrid,
        ProductLookupGridForDuplicate,
        FixedAssetLookupSearch,
        FixedAssetLookupAvailableForSale,
        FixedAssetLookupByLocationCode,
        FixedAssetLookupSearchReceivables,
        FinancialLookupBalance,
        FinancialLookupSearch,
        FinancialLookupSearchPostable,
        FinancialLookupSearchPostableControlAccounts,
        FinancialLookupClosingAvailable,
        FinancialLookupPLSearch,
        FinancialLookupBalanceSearch,
        ProductLookupForEstimates,
        ProductManageLookup,
        ProductBarcodeLookupSearch,
        CustomerGroupsLookup,
        CustomerRegionsLookup,
        StandardNote,
        StaffLookupGrid = StaffLookup,
        FixedAssetLookupGrid = FixedAssetLookup,
        ProductLookupGrid = ProductLookup,
        CustomerLookupGrid = CustomerLookup,
        ProductTypesLookup = ProductTypeLookup,
        ProductGroupsLookup = ProductGroupLookup,
        ProductSubGroupsLookup = ProductSubGroupLookup,
        Products = ProductLookup,
        FinAccounts = FinancialLookupClosingAvailable,
        GlAccounts = FinancialLookupSearchPostable,
        ProductProductService = ProductLookup,
        ProductManualSales = ProductLookup,
        ProductEntity = ProductLookup,
        LookupGridProduct = ProductLookup,
        InstockLookupGridType = ProductLookup,
        GLCode = FinancialLookupSearchPostable,
        GLAccountsEntity = FinancialLookupSearchPostable,
        FinanCOAccountLookupGridType = FinancialLookupSearchPostable,
        FinGLAccount = FinancialLookupSearchPostable,
        LookupGridFinChartOfAccount = FinancialLookupSearchPostable,
        Product = ProductLookup,
        ProductLookupView = ProductLookup,
        Customer_Invoicing = CustomerLookup,
        GLAccount = FinancialLookupSearchPostable,
        Staff = StaffLookup,
        FixedAsset = FixedAssetLookup,
        INProduct = ProductLookup
    }

    /// <summary>The level of the product catalogue that a price or contract rate applies to.</summary>
    public enum ProductPricingLevelType
    {
        None,
        GS1Lookup,
        Product,
        ProductType,
        ProductGroup,
        ProductSubGroup
    }

    /// <summary>How a customer pays: the member of DOCustomer.PaymentTermsEnum.</summary>
    public enum CustomerPaymentTypes
    {
        Prepaid
    }

    /// <summary>Whether finance charges are made on a customer's overdue balance.</summary>
    public enum CustomerFinanceCharges
    {
        Yes,
        System,
        Optional = Yes
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.
    public enum CustomerInvoiceLayoutTypes
    {
        Standard,
        Detailed
    }

    public enum CustomerQuoteLayoutTypes
    {
        Standard,
        Detailed
    }

    public enum CustomerPackingSlipLayoutTypes
    {
        Standard,
        Detailed
    }

    public enum CustomerInvoiceEmailLayoutTypes
    {
        Standard,
        Detailed
    }

    public enum CustomerQuoteEmailLayoutTypes
    {
        Standard,
        Detailed
    }

    public enum CustomerStatementEmailLayoutTypes
    {
        Standard,
        Detailed
    }

    /// <summary>The kind of customer account.</summary>
    public enum CustomerAccountType
    {
        Company,
        Person,
        Business = Company
    }

    /// <summary>The kind of record a periodic charge is made to.</summary>
    public enum PeriodicChargeEntityType
    {
        Customer
    }

    /// <summary>The unit of a periodic charge's frequency.</summary>
    public enum PeriodicChargeFrequencyType
    {
        Days,
        Months
    }

    /// <summary>How a contract rate's percentage applies.</summary>
    public enum CustomerContractRatePercentType
    {
        Percent
    }

    /// <summary>The stock movement a product transaction records.</summary>
    public enum ProductTransactionType
    {
        ReceiveInventory,
        SaleOrInvoice,
        ManualSale,
        WriteOff,
        Order,
        CreateInvoice = SaleOrInvoice
    }

    /// <summary>How kitset prices are redone: recalculated from the components' prices, recosted from their costs, or both.</summary>
    public enum ProductPricesType
    {
        Recalculate,
        Recost,
        Both
    }

    /// <summary>Which accounts the chart of accounts shows; the server takes it as a number.</summary>
    public enum FinancialGridViewDef
    {
        ChartOfAccountsGridDef,
        AssetsGridDef,
        Plain,
        Basic,
        P_AND_L_Names,
        BalanceSheet
    }

    /// <summary>Where a journal comes from.</summary>
    public enum FinJournalSource
    {
        JournalBatch,
        OpeningBalance,
        OpeningBalanceContra
    }

    /// <summary>How old a balance is: the month before the current one, and so on.</summary>
    public enum Month
    {
        Period1,
        Period2,
        Period3,
        One = Period1,
        Two = Period2,
        Three = Period3
    }

    /// <summary>A field whose changes the change log keeps; eAll stands for every field.</summary>
    public enum AuditChangeEntityKey
    {
        eAll = 0,
        eFinanceInterestRate,
        eProductCode = 100101,
        eProductDescription = 100102,
        eProductActive = 100103,
        eProductType = 100104,
        eProductGroup = 100105,
        eProductSubGroup = 100106,
        eProductSellTaxGroup = 100107,
        eProductStopAllSales = 100108,
        eProductAllowDiscounts = 100109,
        eProductTrackQuantities = 100110,
        eAssetCode = 200101,
        eAssetDescription = 200102,
        eAssetBarcode = 200103,
        eAssetSerialNumber = 200104,
        eAssetType = 200105,
        eAssetLocation = 200106,
        eAssetPurchaseDate = 200107,
        eAssetPurchaseValue = 200108,
        eFinanceAccountCode = 400101,
        eFinanceAccountName = 400102,
        eFinanceAccountActive = 400103,
        eFinanceBankAccountNumber = 400104,
        eFinanceBankOpeningRecBalance = 400105
    }

    /// <summary>The module a lockout date applies to.</summary>
    public enum LockoutDateModuleType
    {
        Master,
        FixedAsset,
        Financials,
        Products,
        Customers
    }

    /// <summary>How a lockout date is set: a fixed range, or days before and after today.</summary>
    public enum LockoutDateType
    {
        None,
        DateRange,
        DaysBeforeAndAfter
    }

    /// <summary>The numbers the server generates in sequence.</summary>
    public enum AuditNumType
    {
        UNKNOWN,
        ReceiveInventory,
        ProductOrder,
        InventoryTransfer,
        OrderManualSaleProduct,
        SerialNumberKitset,
        Customer,
        CustomerPayment,
        ProductTransaction,
        Quote15A,
        QuoteNum,
        SalesDocNum,
        TRISales = InventoryTransfer
    }

    public enum BankAccountType
    {
        GENERAL,
        CASH,
        Bank = 1000
    }

    /// <summary>What an imported bank transaction or an import rule is coded to; the Members of the CashbookImportAssignedType lookup.</summary>
    public enum CashbookImportAssignToType
    {
        None,
        GLAccount,
        Creditor,
        Debtor,
        Supplier,
        FixedAmount,
        Account = GLAccount
    }
    /// <summary>The format of a bank's transaction file: the formats the import's file-format dialog offers.</summary>
    public enum CashbookImportFileFormat
    {
        None,
        /// <summary>Comma-separated lines: date, amount, other party, memo, reference (or the columns its heading names).</summary>
        CSV,
        /// <summary>Open Financial Exchange: a STMTTRN block a transaction.</summary>
        OFX,
        /// <summary>Quicken Interchange Format: D, T, P, M and N lines, ^ ending each transaction.</summary>
        QIF
    }
    /// <summary>Why the funds-transfer screen is open.</summary>
    public enum FundsTransferType
    {
        Unknown,
        BankRec,
        CurrencyDifference,
        ToEquityAccount
    }
    /// <summary>The kind of a bank statement line.</summary>
    public enum BankRecTransactionType
    {
        Cashbook,
        Tax,
        TaxRefund
    }
    /// <summary>Whether an amount includes its tax.</summary>
    public enum TaxModeType
    {
        INCLUSIVE,
        EXLUSIVE,
        TaxLineItem,
        Exclusive = EXLUSIVE
    }

    /// <summary>The kind of a customer's open transaction.</summary>
    public enum CustomTransaction
    {
        Invoice,
        ContraCreditInvoice
    }

    /// <summary>How customer balances are aged: by calendar month, or else by periods of Customers_AgingNumDays days.</summary>
    public enum EnumCustomerAgingMethod
    {
        Monthly,
        Days
    }

    /// <summary>Which of a customer's invoices a list shows.</summary>
    public enum InvoiceStatusType
    {
        All,
        Active
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    /// <summary>Which columns the fixed-asset search grid shows.</summary>
    public enum FixedAssetGridViewDef
    {
        All,
        Trading,
        Location,
        BasicCol
    }

    /// <summary>The part of a span of time that a date difference counts.</summary>
    public enum DateIntervalType
    {
        Year,
        Month,
        Day
    }

    /// <summary>What a staff member's tab header shows.</summary>
    public enum StaffDisplayType
    {
        StaffName,
        StaffCode
    }

    /// <summary>The unit of an asset's service interval or warranty term.</summary>
    public enum AssetFinanceFreqType
    {
        Days,
        Weeks,
        Months,
        Years
    }

    /// <summary>What a fixed-asset transaction records.</summary>
    public enum AssetTransactionType
    {
        Addition,
        Disposal,
        Revaluation,
        Depreciation,
        SaleSource,
        Sale,
        SaleReceipt
    }

    /// <summary>Where fixed-asset journals are exported to (the Members of the FixedAssetExportType lookup).</summary>
    public enum JournalExportTypes
    {
        AuditOnly,
        Infusion
    }

    /// <summary>What a fixed asset's tab header shows.</summary>
    public enum FixedAssetDisplayType
    {
        AssetCode,
        Description,
        AssetCodeDescription
    }

    /// <summary>The kind of account the general-ledger account screen shows.</summary>
    public enum FinAccountViewTypes
    {
        GeneralLedger,
        GeneralAccount,
        Grouping,
        Bank,
        /// <summary>The main window's name for a bank account: the same kind as Bank.</summary>
        BankAccount = Bank,
        Inventory
    }

    /// <summary>Which accounts the budget screen lists (the Members of the Financial_BudgetCategories lookup).</summary>
    public enum BudgetCategory
    {
        All,
        IncomeOnly,
        ExpenseOnly
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    /// <summary>What a general-ledger account's tab header shows.</summary>
    public enum FinancialDisplayType
    {
        CodeOnly,
        NameOnly,
        CodeAndName
    }

    /// <summary>What a product's tab header shows.</summary>
    public enum ProductDisplayType
    {
        ProductCode,
        ProductDescription,
        ProductCodeAndDescription
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    /// <summary>
    /// The kinds of general-ledger account: the Members of the DOFinAccountGLfinObjectType lookup. Kept as numbers,
    /// as the screens compare them with lookup members and account type IDs. The screens name the account that
    /// journals are posted to (a bank account among them) GLAccount, FinancialAccount, Checking or ManagedBank, and
    /// the group of accounts (whose total is kept in an Account Total under it) GLGroup or Account.
    /// </summary>
    public struct FinancialObjectType
    {
        private readonly int _value;

        private FinancialObjectType(int value)
        {
            _value = value;
        }

        public static implicit operator int(FinancialObjectType type) { return type._value; }
        public static implicit operator FinancialObjectType(int value) { return new FinancialObjectType(value); }

        public const int GLAccount = 1;
        public const int GLGroup = 2;
        public const int AccountTotal = 3;
        public const int IBGroup = 4;
        public const int IBIncome = 5;
        public const int IBExpense = 6;
        public const int IBCost = 7;
        public const int IBOH = 8;
        public const int FinancialAccount = GLAccount;
        public const int ReconciliationsAllocations = 10;
        public const int InventoryNominal = 11;
        public const int Checking = GLAccount;
        public const int Account = GLGroup;
        public const int ManagedBank = GLAccount;
        public const int Bank = 13;
        public const int Consolidation = 14;
        public const int InventoryAsset = 15;
        public const int InventoryAccount = 16;
    }

    /// <summary>The account types of the general ledger: the Members of the DOFinAccountGLaccountType lookup.</summary>
    public struct FinancialAccountType
    {
        private readonly int _value;

        private FinancialAccountType(int value)
        {
            _value = value;
        }

        public static implicit operator int(FinancialAccountType type) { return type._value; }
        public static implicit operator FinancialAccountType(int value) { return new FinancialAccountType(value); }

        public const int None = 0;
        public const int Asset = 1;
        public const int Liability = 2;
        public const int Capital = 3;
        public const int Income = 4;
        public const int Cost = 5;
        public const int Expense = 6;
        public const int COGS = 7;
        public const int UndistributedCapital = 8;
        public const int Tax = 9;
        public const int Memo = 10;
        public const int Journal = 11;
        public const int Summary = 12;
        public const int Title = 13;
        public const int Revenue = Income;
        public const int Other_Income = 14;
        public const int Assets = Asset;
        public const int FixedAssets = 15;
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.

    /// <summary>A part of a bank account number.</summary>
    public enum BankAccountPart
    {
        BankID,
        BranchID,
        AccountBase,
        AccountSuffix
    }

    /// <summary>Whether a routine imports or exports.</summary>
    public enum ImportExportType
    {
        Import,
        Export,
        CSV,
        ProductImportStocktake
    }

    /// <summary>How a routine's field is found in the file.</summary>
    public enum ImportExportMappingRuleType
    {
        ColumnPosition
    }

    /// <summary>The kinds of data routines import and export (the Members of their data-type list).</summary>
    public enum ImportRoutineDataTypes
    {
        Products = 1,
        GLChartofAccounts = 2,
        StocktakeCount = 4001
    }

    /// <summary>The kind of file a routine reads or writes.</summary>
    public enum ImportExportFileType
    {
        None,
        CSV,
        XML
    }

    /// <summary>How a kitset is made up (no caller names a kind); None for a product that is not a kitset.</summary>
    public enum ProductKitsetType
    {
        None,
        Assembled,
        BuiltOnSale
    }

    /// <summary>Which side of a stock movement an address belongs to.</summary>
    public enum ProductLocationDirection
    {
        None,
        From,
        To,
        Both,
        Out = From,
        In = To,
        Unknown = None
    }

    /// <summary>Which cost a stock line takes from its product (the company setting Products_CostingType).</summary>
    public enum ProductCostingType
    {
        AverageLandedCost,
        LatestLandedCost,
        Average = AverageLandedCost,
        LastCost = LatestLandedCost
    }

    /// <summary>What a line of a stock transaction or sale holds; a new, empty line holds nothing yet (None).</summary>
    public enum ProductTransactionLineType
    {
        Standard = 1,
        Note,
        Subtotal,
        TradeIn,
        GLCode,
        Product = Standard,
        Notes = Note,
        ProductNote = Note,
        OpenText = Note,
        None = 0
    }

    /// <summary>Where a serial number stands: in stock until it is sold.</summary>
    public enum ProductSerialStatus
    {
        InStock,
        SoldInvoiced
    }

    /// <summary>The other programs whose data the server converts into a company database.</summary>
    public enum DataConverterType
    {
        ICTalk
    }

    /// <summary>Where the company keeps the documents of its records.</summary>
    public enum ResourceManagerType
    {
        Local
    }

}
