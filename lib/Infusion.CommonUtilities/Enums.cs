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
        InvoiceInternal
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
        Information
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
        CPCStatement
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
        AccountingEntity,
        StatementPrintOrder,
        CustomerType = CustomerCustomerType,
        Customer_Type = CustomerCustomerType
    }

    /// <summary>The kind of an SMS message template.</summary>
    public enum TemplateTypes
    {
    }

    /// <summary>The kind of document an e-mail is sent for.</summary>
    public enum EmailLinkTypes
    {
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
        Customer
    }

    /// <summary>The kind of value a custom field holds.</summary>
    public enum CustomFieldType
    {
        Text,
        Lookup
    }
}

namespace Infusion.CommonUtilities
{
    /// <summary>The kind of program that logs in to the server.</summary>
    public enum ApplicationType
    {
        BFInfusion
    }

    /// <summary>The basis tax is accounted on; its values are the Members of the Financials_TaxBasisType lookup.</summary>
    public enum TaxBasisType
    {
    }
}

namespace Infusion.CommonUtilities
{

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
        Sale,
        Customer,
        CustomerStatementRecord,
        CustomerTaxInvoice,
        CustomerFinanceChargeReport,
        CustomerCreditManagement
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
        SQLQueryParameter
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
        System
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

}

namespace Infusion.CommonUtilities
{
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

}

namespace Infusion.CommonUtilities
{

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

namespace Infusion.CommonUtilities
{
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
    public enum CustomerInvoiceLayoutTypes { }

    public enum CustomerQuoteLayoutTypes { }

    public enum CustomerPackingSlipLayoutTypes { }

    public enum CustomerInvoiceEmailLayoutTypes { }

    public enum CustomerQuoteEmailLayoutTypes { }

    public enum CustomerStatementEmailLayoutTypes { }

    /// <summary>The kind of customer account.</summary>
    public enum CustomerAccountType { }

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
}

namespace Infusion.CommonUtilities
{
    /// <summary>How an amount given for tax is taken: a line's amount that includes its tax.</summary>
    public enum TaxModeType
    {
        TaxLineItem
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
        Monthly
    }

    /// <summary>How old a balance is: the month before the current one, and so on (One, Two and Three are the same ages).</summary>
    public enum Month
    {
        Period1,
        Period2,
        Period3,
        One = Period1,
        Two = Period2,
        Three = Period3
    }
}
