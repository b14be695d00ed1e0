using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>An account whose balance a consolidation account adds up.</summary>
    [DataContract]
    public class DOFinAccountConsolidation
    {
        [DataMember] public int ConsolidationAccountID { get; set; }
        [DataMember] public DOFinAccountGL Account { get; set; }
    }
}
