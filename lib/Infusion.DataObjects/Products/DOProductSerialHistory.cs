using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>An event in the history of a serial number.</summary>
    [DataContract]
    public class DOProductSerialHistory
    {
        [DataMember] public int ProductStockSerialID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
    }
}
