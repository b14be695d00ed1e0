using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        [DataMember] public int System_BaseCurrency { get; set; }
        [DataMember] public bool System_MultiCurrencyActive { get; set; }
        [DataMember] public DateTime System_ConversionDate { get; set; }
        [DataMember] public int Financials_TaxRegion { get; set; }
        [DataMember] public string Financials_TaxName { get; set; }
        [DataMember] public TaxBasisType Financials_TaxBasis { get; set; }
        [DataMember] public int Financials_YearsToKeepData { get; set; }
        [DataMember] public int Financials_CtlLnkBankRevaluation { get; set; }
        [DataMember] public DateTime FixedAsset_DepreciationLastProcessed { get; set; }
    }
}
