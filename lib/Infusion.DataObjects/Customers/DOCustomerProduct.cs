/*
 * Carries one purchase across the service boundary as a data contract: the buyer's ID, the
 * transaction date and the whole product object.
 */
using System;
using System.Runtime.Serialization;
using Infusion.DataObjects.Products;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A product a customer bought, and when.</summary>
    [DataContract]
    public class DOCustomerProduct
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
    }
}
