using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account.</summary>
    [DataContract]
    public class DOFinAccountGL
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public string AccountCode { get; set; }
    }
}
