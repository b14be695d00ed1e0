using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>An invoice to a customer, known by the audit number of its transaction.</summary>
    [DataContract]
    public class DOCustomerInvoice
    {
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DOCustomer CustomerObject { get; set; }
        [DataMember] public bool EmailInvoice { get; set; }
        [DataMember] public string InvoiceNumber { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DateTime InvoiceDate { get; set; }
        [DataMember] public int ProductTransactionID { get; set; }
    }
}
