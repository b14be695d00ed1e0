/*
 * Serializable bank statement line that links a bank ledger account to a counter account, with its
 * amounts, tax, branch, exchange rates, and reconcile and post states. Child lines in Children
 * form a tree, and the class keeps no totals or flags in step with them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>
    /// A line of a bank statement on a bank account (GLBankAccount): a deposit (Credit) or a withdrawal (Debit) against
    /// another general-ledger account (TransactionGLAccount). It is reconciled, then posted; its Children split it.
    /// </summary>
    [DataContract]
    public class DOFinBankStatementTran : DOBase
    {
        [DataMember] public int BankStatementTranID { get; set; }
        [DataMember] public int ParentStatementTranID { get; set; }
        /// <summary>
        /// The ID members and their object members (GLBankAccount, TransactionGLAccount, TaxRegion)
        /// are set separately, and nothing here keeps them in step.
        /// </summary>
        [DataMember] public int GLBankAccountID { get; set; }
        [DataMember] public DOFinAccountGL GLBankAccount { get; set; }
        [DataMember] public int TransactionGLAccountID { get; set; }
        [DataMember] public DOFinAccountGL TransactionGLAccount { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        /// <summary>
        /// ReconciledDate is not nullable, so it is DateTime.MinValue until it is set. IsReconciled
        /// is a separate flag.
        /// </summary>
        [DataMember] public DateTime ReconciledDate { get; set; }
        /// <summary>
        /// Credit and Debit are two doubles with no rule between them here. Doubles can carry tiny
        /// binary errors, as 0.1 + 0.2 gives 0.30000000000000004.
        /// </summary>
        [DataMember] public double Credit { get; set; }
        [DataMember] public double Debit { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Payee { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Particulars { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string Detail2 { get; set; }
        [DataMember] public string Source { get; set; }
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public int TaxRegionID { get; set; }
        [DataMember] public DOFinTaxRegion TaxRegion { get; set; }
        [DataMember] public TaxModeType TaxMode { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public double Quantity { get; set; }
        [DataMember] public double UnitPrice { get; set; }
        [DataMember] public double ExchangeRate { get; set; }
        [DataMember] public double ExchangeRateUser { get; set; }
        [DataMember] public int TranAuditNum { get; set; }
        [DataMember] public BankRecTransactionType BankRecTransactionType { get; set; }
        [DataMember] public bool IsReconciled { get; set; }
        [DataMember] public bool IsPosted { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsRounding { get; set; }
        [DataMember] public bool IsSplitArchive { get; set; }
        [DataMember] public bool IsValid { get; set; }
        [DataMember] public bool IsAccountReadOnly { get; set; }
        [DataMember] public string ImageForIsEditable { get; set; }
        /// <summary>
        /// HasChildren is stored apart from Children, so it is not recomputed when the list
        /// changes.
        /// </summary>
        [DataMember] public bool HasChildren { get; set; }
        /// <summary>
        /// DOBase's undo puts back this list reference from a shallow copy, so lines added to or
        /// removed from the same list stay after CancelEdit.
        /// </summary>
        [DataMember] public List<DOFinBankStatementTran> Children { get; set; }
        /// <summary>
        /// Nullable, unlike the other dates, so it can hold no value at all.
        /// </summary>
        [DataMember] public DateTime? ClosedDate { get; set; }
    }
}
