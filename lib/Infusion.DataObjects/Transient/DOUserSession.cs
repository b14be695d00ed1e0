using Infusion.CommonUtilities;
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
        [DataMember] public DODatabase CurrentDatabase { get; set; }
        [DataMember] public DOUserPreferenceContext UserPreferenceContext { get; set; }
        [DataMember] public DOLicence Licence { get; set; }
        [DataMember] public DOSecurityRightContext SecurityRightContext { get; set; }
        [DataMember] public bool HasModuleFixedAssets { get; set; }

        /// <summary>The company has the products module.</summary>
        [DataMember] public bool HasModuleProducts { get; set; }
    }
}

namespace Infusion.DataObjects.Transient
{
    /// <summary>The logged-in user's preferences.</summary>
    [DataContract]
    public partial class DOUserPreferenceContext
    {
        [DataMember] public int Financials_DefaultBankAccount { get; set; }
        [DataMember] public bool System_PrintReportsShowPrintDialog { get; set; }
    }

    /// <summary>The company's application settings.</summary>
    [DataContract]
    public partial class DOApplicationSettingContext
    {
        [DataMember] public DateTime System_FinancialYear { get; set; }
        [DataMember] public string System_DatabaseVersion { get; set; }
        [DataMember] public int System_BaseCurrency { get; set; }
        [DataMember] public bool System_MultiCurrencyActive { get; set; }
        [DataMember] public DateTime System_ConversionDate { get; set; }
        [DataMember] public int Financials_TaxRegion { get; set; }
        [DataMember] public string Financials_TaxName { get; set; }
        [DataMember] public TaxBasisType Financials_TaxBasis { get; set; }
        [DataMember] public int Financials_YearsToKeepData { get; set; }
        [DataMember] public int Financials_CtlLnkBankRevaluation { get; set; }
        [DataMember] public DateTime FixedAsset_DepreciationLastProcessed { get; set; }
        [DataMember] public bool Financials_BudgetsNoDecimals { get; set; }
        [DataMember] public string NumericMask { get; set; }
        [DataMember] public int System_DecimalPlaces { get; set; }
        [DataMember] public EnumCustomerAgingMethod Customers_AgingMethod { get; set; }
        [DataMember] public int Customers_AgingNumDays { get; set; }
        [DataMember] public double Customers_DefaultOverdueInterestRate { get; set; }
        [DataMember] public DateTime System_TransDateFrom { get; set; }
        [DataMember] public DateTime System_TransDateTo { get; set; }
        [DataMember] public bool System_ShowAllTrans { get; set; }
    }

    /// <summary>Tells the screens that a record is locked.</summary>
    public class DORecordLockInfo
    {
        public DORecordLockInfo(Exception lockException, RecordLockingType lockingType)
        {
            LockException = lockException;
            LockingType = lockingType;
        }

        public Exception LockException { get; private set; }
        public RecordLockingType LockingType { get; private set; }
    }

    public enum RecordLockingType
    {
        ExplicitLock
    }
}
