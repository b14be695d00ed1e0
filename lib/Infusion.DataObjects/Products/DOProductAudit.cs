using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>One movement in a product's stock history, under the audit number of the transaction that made it.</summary>
    [DataContract]
    public class DOProductAudit
    {
        [DataMember] public int ProductID { get; set; }
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public long AuditNumber { get; set; }
    }
}
