using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account.</summary>
    [DataContract]
    public class DOFinAccountGL
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public int CurrencyID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string AccountCode { get; set; }
    }
}
