using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A rule that codes imported bank transactions whose memo or other party contain its own (on one bank account, or all when BankAccountID is 0); its child rules (ParentRuleID) share the amount out to accounts by percentage or fixed amount.</summary>
    [DataContract]
    public class DOFinBankStatementImportRule : DOBase
    {
        [DataMember] public int RuleID { get; set; }
        [DataMember] public int ParentRuleID { get; set; }
        [DataMember] public int BankAccountID { get; set; }
        [DataMember] public int AccountID { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Memo { get; set; }
        [DataMember] public string OtherParty { get; set; }
        [DataMember] public CashbookImportAssignToType ProcessType { get; set; }
        [DataMember] public double Percentage { get; set; }
        [DataMember] public double FixedAmount { get; set; }
        [DataMember] public bool CheckForEquality { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
