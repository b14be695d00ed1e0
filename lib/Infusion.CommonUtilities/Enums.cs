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

    /// <summary>The user-kept lookup lists (DOLookupExternal.Collection).</summary>
    public enum LookupExternal
    {
        CustomerGroup,
        CustomerRegion,
        ProductPricingTableMember
    }

    /// <summary>The system-kept lookup lists (DOLookupInternal.Collection).</summary>
    public enum LookupInternal
    {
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
        CustomerStatementEmailLayout
    }

    /// <summary>The kinds of record that custom fields and other shared records belong to.</summary>
    public enum InfusionEntity
    {
        Customer
    }

    /// <summary>The lookup grid a screen shows for picking an entity.</summary>
    public enum LookupGridType
    {
        ProductLookup,
        ProductTypeLookup,
        ProductGroupLookup,
        ProductSubGroupLookup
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
}
