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

    /// <summary>The kinds of the lookups that users keep (LookupExternal) in the company's database.</summary>
    public enum LookupExternal
    {
        ProductPricingLevel
    }

    /// <summary>The kinds of the lookups that the program itself defines.</summary>
    public enum LookupInternal
    {
        ProductPricingRoundingLevel,
        SalesTypes,
        ProductCostingType,
        DecimalPlaces,
        ProductQuantityHandlingType
    }

    /// <summary>What a search grid lists.</summary>
    public enum LookupGridType
    {
        Products
    }

    /// <summary>How kitset prices are redone: recalculated from the components' prices, recosted from their costs, or both.</summary>
    public enum ProductPricesType
    {
        Recalculate,
        Recost,
        Both
    }
}
