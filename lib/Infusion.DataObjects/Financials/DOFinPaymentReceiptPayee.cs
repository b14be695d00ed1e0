using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A payee of the cashbook's payments (IsPayment) or receipts, with the lines last entered for them.</summary>
    [DataContract]
    public class DOFinPaymentReceiptPayee
    {
        [DataMember] public int PaymentReceiptPayeeID { get; set; }
        [DataMember] public bool IsPayment { get; set; }
        [DataMember] public string PayeeName { get; set; }
        [DataMember] public int GLBankAccountID { get; set; }
        [DataMember] public int PaymentMethodLookupID { get; set; }
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public List<DOFinPaymentReceipt> PaymentsReceipts { get; set; }
    }
}
