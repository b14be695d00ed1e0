/*
 * A data contract for one posting on a customer's account, carrying both a Debit and a Credit
 * amount and linking to the customer only by CustomerID, with no customer object.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A transaction posted to a customer's account.</summary>
    [DataContract]
    public class DOCustomerAudit
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public int AuditNum { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public decimal Debit { get; set; }
        [DataMember] public decimal Credit { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Details { get; set; }
    }
}
