/*
 * Carries a logged-in session to the client as data contracts: the session with its user,
 * database, licence and module and role flags, the user's preferences, the company's application
 * settings, and the lock information that screens report. DOApplicationSettingContext is the one
 * class here with behaviour. On deserialization it snapshots every public property under a dotted
 * setting name, so IsDirty can compare later values with what arrived. GetApplicationSettingValue
 * and SetApplicationSettingValue read and write settings by that dotted name through reflection,
 * turning values to and from text. BeginEdit, EndEdit and CancelEdit give a setup screen a
 * one-level undo by copying the object and restoring from the copy.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using System;
using System.Runtime.Serialization;
using Infusion.DataObjects.Staff;

namespace Infusion.DataObjects.Transient
{
    /// <summary>The session the server opened for a logged-in user.</summary>
    [DataContract]
    public partial class DOUserSession
    {
        [DataMember] public Guid SessionID { get; set; }
        [DataMember] public DOUser User { get; set; }
        [DataMember] public DOStaffMember StaffMember { get; set; }
        [DataMember] public string UserFullName { get; set; }
        [DataMember] public DODatabase CurrentDatabase { get; set; }
        [DataMember] public DOUserPreferenceContext UserPreferenceContext { get; set; }
        [DataMember] public DOLicence Licence { get; set; }
        [DataMember] public DOSecurityRightContext SecurityRightContext { get; set; }
        /// <summary>
        /// Module and role flags are plain serialized booleans that default to false, so a flag
        /// left out of the received data reads as not granted.
        /// </summary>
        [DataMember] public bool HasModuleFixedAssets { get; set; }

        /// <summary>The company has the products module.</summary>
        [DataMember] public bool HasModuleProducts { get; set; }
        [DataMember] public bool HasModuleFinancials { get; set; }
        /// <summary>
        /// Role flag names join area, screen and action with underscores; they are not the dotted
        /// setting names that DOApplicationSettingContext maps, and nothing here looks them up by
        /// name.
        /// </summary>
        [DataMember] public bool HasRoleAdmin_Database_Backups_Schedule { get; set; }
        [DataMember] public bool HasRoleAdmin_Database_Backups_Create { get; set; }
        [DataMember] public bool HasRoleAdmin_Database_Backups_Restore { get; set; }
        [DataMember] public bool HasRoleFixedAssets { get; set; }
        [DataMember] public bool HasModuleCustomers { get; set; }
        [DataMember] public bool HasModuleCashbook { get; set; }
        [DataMember] public bool HasRoleCashbook_Actions_BankReconciliation { get; set; }
        [DataMember] public bool HasRoleFinancials_Actions_CanPostToControlAccounts { get; set; }
        [DataMember] public bool HasModuleJobManagement { get; set; }
        [DataMember] public bool HasRoleFixedAssets_Manage_Modify { get; set; }
        [DataMember] public bool HasRoleProducts_Manage_Pricing_EditCostPrice { get; set; }
        [DataMember] public bool HasRoleProducts_Manage_Pricing_EditSellingPrice { get; set; }
        [DataMember] public bool HasRoleCustomers_Manage_Invoices_EditRates { get; set; }
        [DataMember] public bool HasRoleCustomers_Manage_Quotes_EditRates { get; set; }
        [DataMember] public bool HasRoleCustomers_Manage_Tabs_Details_CustomerGroup { get; set; }
        [DataMember] public bool HasRoleCustomers_Manage_Tabs_Details_Manager { get; set; }
        [DataMember] public bool HasRoleCustomers_Manage_Tabs_Details_SalesRep { get; set; }
        [DataMember] public bool HasRoleStaff_Manage_Invoices_ByLocation { get; set; }
        [DataMember] public bool HasRoleAdmin_Actions_CanUpdateService { get; set; }
        [DataMember] public bool HasRoleStaff_Manage_Add { get; set; }
        [DataMember] public bool HasRoleStaff_Manage_Modify { get; set; }
        [DataMember] public bool HasRoleStaff_Manage_Enquire { get; set; }
        [DataMember] public bool HasRoleStaff_Manage_Duplicate { get; set; }
        [DataMember] public bool HasRoleFixedAssets_Manage_Add { get; set; }
        [DataMember] public bool HasRoleFixedAssets_Manage_Enquire { get; set; }
        [DataMember] public bool HasRoleFixedAssets_Manage_Duplicate { get; set; }
    }
}

namespace Infusion.DataObjects.Transient
{
    /// <summary>The logged-in user's preferences.</summary>
    [DataContract]
    public partial class DOUserPreferenceContext : DOBase
    {
        [DataMember] public int Financials_DefaultBankAccount { get; set; }
        [DataMember] public bool System_PrintReportsShowPrintDialog { get; set; }
        /// <summary>How the user last chose to redo kitset prices.</summary>
        [DataMember] public ProductPricesType Products_KitsetRepriceType { get; set; }
        [DataMember] public bool System_MinimiseRibbon { get; set; }
        [DataMember] public bool System_LoadSearchGridAsDefault { get; set; }
        /// <summary>
        /// Each module's tab header display type is its own enum, so one module's choice cannot be
        /// stored in another module's property.
        /// </summary>
        [DataMember] public StaffDisplayType Staff_TabHeaderDisplayType { get; set; }
        [DataMember] public int FixedAsset_DefaultSelectedTabEnquiry { get; set; }
        [DataMember] public FixedAssetDisplayType FixedAsset_TabHeaderDisplayType { get; set; }
        [DataMember] public FinancialDisplayType Financials_TabHeaderDisplayType { get; set; }
        [DataMember] public ProductDisplayType Products_TabHeaderDisplayType { get; set; }
        /// <summary>
        /// Module colours are kept as text; a colour not sent stays null.
        /// </summary>
        [DataMember] public string Cashbook_ModuleColour { get; set; }
        [DataMember] public string Financials_ModuleColour { get; set; }
        [DataMember] public string FixedAsset_ModuleColour { get; set; }
        [DataMember] public string Products_ModuleColour { get; set; }
        [DataMember] public string Staff_ModuleColour { get; set; }
        /// <summary>The value each preference has until the user changes it.</summary>
        [DataMember] public List<DOUserPreference> DefaultPreferences { get; set; }
        [DataMember] public int Financial_DefaultSelectedTabEnquiry { get; set; }
        [DataMember] public int Customer_DefaultSelectedTabEnquiry { get; set; }
        [DataMember] public bool System_HideNonCriticalQuestions { get; set; }
        [DataMember] public bool System_UseStaffAsLocationDefault { get; set; }
        /// <summary>Data-entry screens open in windows of their own instead of as tabs.</summary>
        [DataMember] public bool System_DataEntryWindowsPopup { get; set; }
    }

    /// <summary>The company's application settings.</summary>
    [DataContract]
    public partial class DOApplicationSettingContext
    {
        /// <summary>
        /// A property name is its setting name with the dot turned into an underscore, so this is
        /// the setting "System.FinancialYear" for IsDirty, GetApplicationSettingValue and
        /// SetApplicationSettingValue.
        /// </summary>
        [DataMember] public DateTime System_FinancialYear { get; set; }
        [DataMember] public string System_DatabaseVersion { get; set; }
        [DataMember] public int System_BaseCurrency { get; set; }
        [DataMember] public bool System_MultiCurrencyActive { get; set; }
        [DataMember] public DateTime System_ConversionDate { get; set; }
        [DataMember] public int Financials_TaxRegion { get; set; }
        [DataMember] public string Financials_TaxName { get; set; }
        /// <summary>
        /// An enum setting: SetApplicationSettingValue parses its text with Enum.Parse, so it takes
        /// a TaxBasisType member name or its number as text, and GetApplicationSettingValue gives
        /// back the member name.
        /// </summary>
        [DataMember] public TaxBasisType Financials_TaxBasis { get; set; }
        [DataMember] public int Financials_YearsToKeepData { get; set; }
        [DataMember] public int Financials_CtlLnkBankRevaluation { get; set; }
        [DataMember] public DateTime FixedAsset_DepreciationLastProcessed { get; set; }
        [DataMember] public bool Financials_BudgetsNoDecimals { get; set; }
        /// <summary>
        /// Has no underscore, so its setting name is "NumericMask" unchanged; Replace finds nothing
        /// to swap in either direction.
        /// </summary>
        [DataMember] public string NumericMask { get; set; }
        [DataMember] public int System_DecimalPlaces { get; set; }
        /// <summary>The price levels (LookupIDs) whose prices products keep as their static prices Sell1..Sell8.</summary>
        [DataMember] public int Products_Price1 { get; set; }
        [DataMember] public int Products_Price2 { get; set; }
        [DataMember] public int Products_Price3 { get; set; }
        [DataMember] public int Products_Price4 { get; set; }
        [DataMember] public int Products_Price5 { get; set; }
        [DataMember] public int Products_Price6 { get; set; }
        [DataMember] public int Products_Price7 { get; set; }
        [DataMember] public int Products_Price8 { get; set; }

        /// <summary>The tax group that prices are taxed by unless a product says otherwise.</summary>
        [DataMember] public int Financials_DefaultTaxGroup { get; set; }

        /// <summary>The quantity a new stock line starts with.</summary>
        [DataMember] public double Products_DefaultInvoiceQuantity { get; set; }
        [DataMember] public ProductCostingType Products_CostingType { get; set; }

        /// <summary>
        /// Snapshot of each public property as received, keyed by dotted setting name; null until
        /// the object is deserialized, so an object built with new counts every setting as dirty.
        /// </summary>
        private Dictionary<string, object> _received;

        /// <summary>
        /// Whether the setting (named "Products.Price1" for Products_Price1) differs from the value received from the
        /// server; settings that never came from the server count as changed.
        /// </summary>
        public bool IsDirty(string settingName)
        {
            object received;
            // The tests stop at the first true: no snapshot, name not in the snapshot, or snapshot
            // value unequal to the current one. Value is reached only for a name found in the
            // snapshot, so an unknown name returns true instead of throwing. object.Equals
            // compares boxed values by value: Financials_TaxRegion received as 5 and still 5 is
            // not dirty; set to 6, it is.
            return _received == null || !_received.TryGetValue(settingName, out received) || !Equals(received, Value(settingName));
        }

        /// <summary>
        /// Runs after DataContractSerializer fills the object, so the snapshot holds the received
        /// values before any screen changes them.
        /// </summary>
        [OnDeserialized]
        private void OnReceived(StreamingContext context)
        {
            // A new dictionary on each deserialization; _received is not a DataMember, so it is
            // never serialized and lives only on the side that received the object.
            _received = new Dictionary<string, object>();
            // Indexed properties are skipped because GetValue without index arguments cannot read
            // them. Replace turns every underscore into a dot, so Products_Price1 is stored under
            // "Products.Price1".
            foreach (var property in GetType().GetProperties())
                if (property.GetIndexParameters().Length == 0)
                    _received[property.Name.Replace('_', '.')] = property.GetValue(this, null);
        }

        private object Value(string settingName)
        {
            // Reverses the naming, "Products.Price1" to Products_Price1. For an unknown name
            // GetProperty returns null and the GetValue call throws NullReferenceException.
            return GetType().GetProperty(settingName.Replace('.', '_')).GetValue(this, null);
        }
        /// <summary>The company accounts by branch.</summary>
        [DataMember] public bool Financials_BranchesActive { get; set; }

        /// <summary>The control account that purchases go to by default (0 when not set up).</summary>
        [DataMember] public int Financials_CtlLnkDefaultPurchases { get; set; }

        /// <summary>The control account that closing stock goes to (0 when not set up).</summary>
        [DataMember] public int Financials_CtlLnkClosingStock { get; set; }

        /// <summary>The first day an account's transactions show from, unless the user shows them all.</summary>
        [DataMember] public DateTime System_TransDateFrom { get; set; }

        /// <summary>The last day an account's transactions show to.</summary>
        [DataMember] public DateTime System_TransDateTo { get; set; }

        /// <summary>An account's transactions show whatever their date.</summary>
        [DataMember] public bool System_ShowAllTrans { get; set; }

        /// <summary>The interest (percent) charged on a customer's overdue balance when the customer takes the system's rate.</summary>
        [DataMember] public double Customers_DefaultOverdueInterestRate { get; set; }
        [DataMember] public string System_RollbackCapLimit { get; set; }
        [DataMember] public string System_RollbackFrequencyID { get; set; }
        /// <summary>
        /// Each module (master, fixed assets, financials, products, customers) has the same five
        /// lockout settings: a type and days before and after as text, and start and end dates; the
        /// text ones pass through SetApplicationSettingValue unconverted.
        /// </summary>
        [DataMember] public string System_MasterLockoutDateType { get; set; }
        [DataMember] public string System_MasterLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_MasterLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_MasterLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_MasterLockoutDateEndDate { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateType { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_FixedAssetLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_FixedAssetLockoutDateEndDate { get; set; }
        [DataMember] public string System_FinancialsLockoutDateType { get; set; }
        [DataMember] public string System_FinancialsLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_FinancialsLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_FinancialsLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_FinancialsLockoutDateEndDate { get; set; }
        [DataMember] public string System_ProductsLockoutDateType { get; set; }
        [DataMember] public string System_ProductsLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_ProductsLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_ProductsLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_ProductsLockoutDateEndDate { get; set; }
        [DataMember] public string System_CustomersLockoutDateType { get; set; }
        [DataMember] public string System_CustomersLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_CustomersLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_CustomersLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_CustomersLockoutDateEndDate { get; set; }
        /// <summary>
        /// Outgoing mail settings; the port is an int, so SetApplicationSettingValue throws on text
        /// that is not a whole number.
        /// </summary>
        [DataMember] public string Email_OutgoingMailHost { get; set; }
        [DataMember] public int Email_OutgoingMailPort { get; set; }
        [DataMember] public string Email_OutgoingMailHostUsername { get; set; }
        [DataMember] public string Email_OutgoingMailHostPassword { get; set; }
        [DataMember] public string Email_OutgoingMailFrom { get; set; }
        [DataMember] public bool Email_OutgoingMailUseCreator { get; set; }
        [DataMember] public string Email_OutgoingMailCC { get; set; }
        [DataMember] public string Email_OutgoingMailBCC { get; set; }
        [DataMember] public bool Email_QueueEmails { get; set; }
        [DataMember] public bool Email_AutoSend { get; set; }
        [DataMember] public bool Email_InvoiceAutoSendEnabled { get; set; }
        [DataMember] public bool Email_QuoteAutoSendEnabled { get; set; }
        [DataMember] public bool Email_StatementAutoSendEnabled { get; set; }
        [DataMember] public bool Email_PackingSlipAutoSendEnabled { get; set; }
        [DataMember] public bool Email_PuchaseOrderAutoSendEnabled { get; set; }
        [DataMember] public bool Email_RemittanceAdviceAutoSendEnabled { get; set; }
        [DataMember] public bool Email_LettersAutoSendEnabled { get; set; }
        [DataMember] public bool Cashbook_ShowQuantityAndUnits { get; set; }
        [DataMember] public bool Cashbook_ShowRegionColumn { get; set; }
        [DataMember] public int Financials_CtlLnkTaxPayment { get; set; }
        /// <summary>
        /// Dates set through SetApplicationSettingValue are parsed with the current culture, and
        /// GetApplicationSettingValue formats them the same way, so text round trips need the same
        /// culture at both ends.
        /// </summary>
        [DataMember] public DateTime Financials_LastTaxCloseOff { get; set; }
        [DataMember] public int Financials_CtlLnkRounding { get; set; }
        [DataMember] public EnumCustomerAgingMethod Customers_AgingMethod { get; set; }
        [DataMember] public int Customers_AgingNumDays { get; set; }
        /// <summary>
        /// Fixed-asset general-ledger codes are strings, like the codes in DOFixedAssetGLCode,
        /// while the Financials_CtlLnk settings are ints.
        /// </summary>
        [DataMember] public string FixedAsset_AssetAdjustGLID { get; set; }
        [DataMember] public string FixedAsset_GainOnSaleGLID { get; set; }
        [DataMember] public string FixedAsset_LossOnSaleGLID { get; set; }
        [DataMember] public int Financials_CtlLnkTaxIncome { get; set; }
        [DataMember] public int Financials_CtlLnkTaxExpense { get; set; }
        [DataMember] public int Financials_CtlLnkTaxCustom { get; set; }
        [DataMember] public int Financials_CtlLnkFreightOutward { get; set; }
        [DataMember] public int Financials_CtlLnkFreightInward { get; set; }
        [DataMember] public int Financials_CtlLnkDefaultSales { get; set; }
        [DataMember] public int Financials_CtlLnkDefaultClosingStock { get; set; }
        [DataMember] public int Financials_CtlLnkTradeInSales { get; set; }
        [DataMember] public int Financials_CtlLnkTradeInPurchases { get; set; }
        [DataMember] public int Financials_CtlLnkCustomerControl { get; set; }
        [DataMember] public int Financials_CtlLnkCustomerDiscounts { get; set; }
        [DataMember] public int Financials_CtlLnkFinanceCharges { get; set; }
        /// <summary>The months from one tax return to the next (a Member of the Tax_Return_Frequencies lookup).</summary>
        [DataMember] public int Financials_TaxReturnFrequency { get; set; }
        [DataMember] public int FixedAsset_JournalExportType { get; set; }
        [DataMember] public string FixedAsset_JournalExportPath { get; set; }
        [DataMember] public bool FixedAsset_AssetCodeAuto { get; set; }

        /// <summary>The setting (named "FixedAsset.JournalExportPath" for FixedAsset_JournalExportPath) as text.</summary>
        public string GetApplicationSettingValue(string settingName)
        {
            // Convert.ToString formats numbers and dates in the current culture, turns a null
            // string setting into an empty string, and gives an enum as its member name and a bool
            // as True or False.
            return Convert.ToString(Value(settingName));
        }

        /// <summary>
        /// Writes a setting from text, the reverse of GetApplicationSettingValue:
        /// ("Customers.AgingNumDays", "30") stores the int 30, and ("System.ShowAllTrans", "True")
        /// stores true. Text that does not convert to the property's type throws, and an unknown
        /// name throws from the null property.
        /// </summary>
        public void SetApplicationSettingValue(string settingName, string value)
        {
            var property = GetType().GetProperty(settingName.Replace('.', '_'));
            // Enum properties go through Enum.Parse, which Convert.ChangeType cannot do for them;
            // every other type goes through Convert.ChangeType to the property's own type.
            property.SetValue(this, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value) : Convert.ChangeType(value, property.PropertyType), null);
        }

        /// <summary>
        /// The copy BeginEdit takes; null while no edit is open, which CancelEdit checks first.
        /// </summary>
        private DOApplicationSettingContext _beforeEdit;

        /// <summary>A setup screen's edit of the settings: kept by EndEdit, undone by CancelEdit.</summary>
        public void BeginEdit()
        {
            // MemberwiseClone copies every field at once, _received and any earlier _beforeEdit
            // included. A second BeginEdit before EndEdit or CancelEdit replaces the saved copy,
            // so CancelEdit then undoes only back to that second call.
            _beforeEdit = (DOApplicationSettingContext)MemberwiseClone();
        }

        public void EndEdit()
        {
            // Dropping the copy keeps the edited values; IsDirty still compares them with the
            // snapshot taken on receipt, not with the state at BeginEdit.
            _beforeEdit = null;
        }

        public void CancelEdit()
        {
            // With no open edit (no BeginEdit, or after EndEdit or CancelEdit) there is nothing to
            // restore, so the call does nothing.
            if (_beforeEdit == null)
                return;
            // Restores each writable, non-indexed public property from the copy. The copy is
            // shallow, which is enough for strings and value types; _received is a field, not a
            // property, so it is left as it is.
            foreach (var property in GetType().GetProperties())
                if (property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(this, property.GetValue(_beforeEdit, null), null);
            // Closes the edit, so a second CancelEdit does nothing.
            _beforeEdit = null;
        }
        /// <summary>The company logo as base-64 image data, "0" when the company has none.</summary>
        [DataMember] public string System_CompanyLogo { get; set; }
        /// <summary>
        /// Customer settings from here are plain booleans; through SetApplicationSettingValue they
        /// take text such as "True" or "false".
        /// </summary>
        [DataMember] public bool Customers_AutoBuildCustomerCode { get; set; }
        [DataMember] public bool Customers_AutoNumberCustomerAccountID { get; set; }
        [DataMember] public bool Customers_IsCustomerAddress1Compulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerAddress2Compulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerPostCodeCompulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerGroupCompulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerTypeCompulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerManagerCompulsory { get; set; }
        [DataMember] public bool Customers_IsCustomerSalesRepCompulsory { get; set; }
        [DataMember] public bool Customers_AllowDiscounts { get; set; }
        [DataMember] public bool Customers_AllowRatesOverwrite { get; set; }
        [DataMember] public bool Customers_ActivateBackorders { get; set; }
        [DataMember] public bool Customers_CheckForDuplicateOrderNumWhenInvoicing { get; set; }
        [DataMember] public bool Customers_AllowAutoPayPartialInvoices { get; set; }
        /// <summary>Where the company keeps the documents of its records.</summary>
        [DataMember] public ResourceManagerType System_ResourceType { get; set; }
    }

    /// <summary>Tells the screens that a record is locked.</summary>
    public class DORecordLockInfo
    {
        /// <summary>
        /// Pairs the lock exception with the kind of record it was raised for. Both are fixed here
        /// by their private setters, and only CustomMessage can be set afterwards.
        /// </summary>
        public DORecordLockInfo(RecordLockException lockException, RecordLockingType lockingType)
        {
            RecordLockException = lockException;
            RecordLockType = lockingType;
        }

        public RecordLockException RecordLockException { get; private set; }
        public RecordLockingType RecordLockType { get; private set; }

        /// <summary>What the message says of the record, for a UserDefined lock.</summary>
        public string CustomMessage { get; set; }
    }

    /// <summary>
    /// The kinds of record a lock can be on, passed with the exception in DORecordLockInfo. Member
    /// order sets the underlying values, from ExplicitLock at 0 to FinancialJournalBatch at 12, so
    /// inserting a member shifts the values of all the members after it.
    /// </summary>
    public enum RecordLockingType
    {
        ExplicitLock,
        FixedAsset,
        StaticRecord,
        BankStatementImportRule,
        CloseOffBankRec,
        FinancialAccount,
        CashbookAccount,
        UserDefined,
        Staff,
        Depreciation,
        ProductInventory,
        Customer,
        FinancialJournalBatch
    }
}
