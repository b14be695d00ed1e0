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
    }
}
