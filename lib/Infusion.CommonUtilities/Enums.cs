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
        WindowsForm
    }

    /// <summary>The module a screen belongs to.</summary>
    public enum InfusionModules
    {
        None,
        Admin,
        Common,
        DealerAdmin,
        Dispensary,
        FinancialCOA,
        FixedAsset,
        Main,
        Products,
        STAFF,
        Staff,
        Store
    }

    /// <summary>The kind of a toast notification.</summary>
    public enum NotificationType
    {
        News,
        Important,
        Update
    }

    /// <summary>A move through a list of entities.</summary>
    public enum EntityNavigation
    {
        First,
        Previous,
        Next,
        Last
    }

    /// <summary>The kind of an entry of the server's event log.</summary>
    public enum EventLogEntryTypeInfusion
    {
        Backup,
        Success,
        Failure,
        FailureAudit,
        Warning
    }

    /// <summary>The kinds of entity whose changes the server keeps a log of.</summary>
    public enum InfusionEntity
    {
        eCompany,
        eStore,
        eProduct,
        eEftSupplier,
        eAsset,
        eAssetLoc,
        eAssetClass,
        eFinanceGlAccount
    }

    /// <summary>A field whose changes the change log keeps; eAll stands for every field.</summary>
    public enum AuditChangeEntityKey
    {
        eAll = 0,
        eFinanceInterestRate
    }

    /// <summary>The lists of the server's fixed lookups.</summary>
    public enum LookupInternal
    {
        RollbackCapLimit,
        RollbackFrequency,
        modLockoutDate,
        Email_Link_Types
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
        ReceiveInventory
    }

    /// <summary>The kinds of document that are e-mailed.</summary>
    public enum EmailLinkTypes
    {
        INVOICE = 1,
        ACCOUNT_STATEMENT,
        QUOTE,
        RECEIPT,
        PACKING_SLIP,
        REMITTANCE_ADVICE,
        PURCHASE_ORDER,
        LETTERS
    }

    public enum ReportType
    {
        AuditEventReport
    }

    public enum BankAccountType
    {
        GENERAL,
        CASH
    }
}
