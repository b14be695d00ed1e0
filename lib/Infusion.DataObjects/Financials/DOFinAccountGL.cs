using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account.</summary>
    [DataContract]
    public class DOFinAccountGL : DOBase
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public DOFinAccountBank BankAccount { get; set; }
    }
}
