using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A quote given to a customer; it is pending until it is invoiced or deleted.</summary>
    [DataContract]
    public class DOCustomerQuote
    {
        [DataMember] public int QuoteID { get; set; }
        [DataMember] public DateTime ExpiryDate { get; set; }
        [DataMember] public string QuoteNumber { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public DateTime QuoteDate { get; set; }
        [DataMember] public int QuoteStatusID { get; set; }
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public string InvoiceNumber { get; set; }
    }
}
