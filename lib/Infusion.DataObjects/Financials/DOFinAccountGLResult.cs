using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account as the chart of accounts and the opening balances list it, with its balance at the start.</summary>
    [DataContract]
    public class DOFinAccountGLResult : DOFinAccountGL
    {
        [DataMember] public double OpeningBalance { get; set; }
        [DataMember] public double AdjustedOpeningBalance { get; set; }
    }
}
