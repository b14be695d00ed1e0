/*
 * One coded line of a payee's payment or receipt, as a data contract. DOFinPaymentReceiptPayee
 * carries a list of these in PaymentsReceipts, next to the payee's own Amount, bank account and
 * payment method.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A line of a payee's payment or receipt: the amount coded to a general-ledger account.</summary>
    [DataContract]
    public class DOFinPaymentReceipt
    {
        [DataMember] public int GLBankAccountID { get; set; }
        [DataMember] public int TransactionGLAccountID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        /// <summary>
        /// The money fields, quantity and rate are decimal, so they keep exact base-ten values with
        /// no binary rounding, unlike the double amounts on DOFinJournal.
        /// </summary>
        [DataMember] public decimal Credit { get; set; }
        [DataMember] public decimal Debit { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Particulars { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public int TaxRegionID { get; set; }
        [DataMember] public int BranchID { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public decimal UnitPrice { get; set; }
        [DataMember] public decimal ExchangeRate { get; set; }
    }
}
