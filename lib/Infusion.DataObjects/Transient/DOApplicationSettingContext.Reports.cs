using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        [DataMember] public string Financials_TaxName { get; set; }
    }
}
