using System.Runtime.Serialization;
using Infusion.DataObjects.Common;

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
        [DataMember] public double OpeningBalance { get; set; }
        [DataMember] public DOFinBankAccount BankAccount { get; set; }
        [DataMember] public string BankAccountWebsite { get; set; }
        [DataMember] public DOCurrency Currency { get; set; }
    }
}
