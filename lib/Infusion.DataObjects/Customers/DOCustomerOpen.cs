using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer's open transaction (an invoice or a credit note): its amount (Credit) and what has been paid of it.</summary>
    [DataContract]
    public class DOCustomerOpen
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public CustomTransaction TransactionType { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public DateTime DueDate { get; set; }
        [DataMember] public decimal Credit { get; set; }
        [DataMember] public decimal PaidAmount { get; set; }
        [DataMember] public bool Matched { get; set; }
        [DataMember] public decimal PostedAmount { get; set; }
        [DataMember] public decimal Discount { get; set; }
        [DataMember] public string Reference { get; set; }
    }
}
