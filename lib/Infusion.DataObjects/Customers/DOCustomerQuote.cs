/*
 * Serialized quote header. Freight, rounding, custom fields and the product transaction come from
 * DOSalePurchDocBase, and this class adds numbering, dates, status, the parties and the total.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A quote given to a customer; it is pending until it is invoiced or deleted.</summary>
    [DataContract]
    public class DOCustomerQuote : DOSalePurchDocBase
    {
        [DataMember] public int QuoteID { get; set; }
        [DataMember] public DateTime ExpiryDate { get; set; }
        [DataMember] public string QuoteNumber { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public DateTime QuoteDate { get; set; }
        [DataMember] public int QuoteStatusID { get; set; }
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public string InvoiceNumber { get; set; }
        /// <summary>
        /// CustomerID and CustomerObject are set separately, and nothing here keeps them in step.
        /// </summary>
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DOCustomer CustomerObject { get; set; }
        [DataMember] public int ProductTransactionID { get; set; }
        [DataMember] public DateTime DeliveryDate { get; set; }
        [DataMember] public int ChargeToContactDetailID { get; set; }
        [DataMember] public int DeliveryContactDetailID { get; set; }
        /// <summary>
        /// Total is a decimal, so money sums stay exact, unlike the double amounts of the financial
        /// objects.
        /// </summary>
        [DataMember] public decimal Total { get; set; }
    }
}
