using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A bank transaction imported from the bank's file: a deposit when its Amount is positive, a withdrawal when negative.</summary>
    [DataContract]
    public class DOFinBankStatementImport
    {
        [DataMember] public string OtherParty { get; set; }
        [DataMember] public string Memo { get; set; }
        [DataMember] public double Amount { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public string Reference { get; set; }
        /// <summary>The account the transaction is coded to (by the user, or by its rule's one share).</summary>
        [DataMember] public int AccountID { get; set; }
        /// <summary>The import rule that codes it (0: none).</summary>
        [DataMember] public int RuleID { get; set; }
    }
}
