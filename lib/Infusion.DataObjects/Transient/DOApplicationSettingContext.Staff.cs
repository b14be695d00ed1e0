using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        [DataMember] public bool Financials_BudgetsNoDecimals { get; set; }
        [DataMember] public string NumericMask { get; set; }
        [DataMember] public int System_DecimalPlaces { get; set; }
    }
}
