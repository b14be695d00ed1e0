using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A bank transaction imported from the bank's file.</summary>
    [DataContract]
    public class DOFinBankStatementImport
    {
        [DataMember] public string OtherParty { get; set; }
        [DataMember] public string Memo { get; set; }
        [DataMember] public double Amount { get; set; }
    }
}
