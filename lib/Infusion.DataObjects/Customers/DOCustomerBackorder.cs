using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A sold line that stock could not fill when it was invoiced: its product and quantity are the line's (ProductTransactionLineID, its BackOrderQuantity).</summary>
    [DataContract]
    public class DOCustomerBackorder
    {
        [DataMember] public int BackorderID { get; set; }
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public int ProductTransactionLineID { get; set; }
        [DataMember] public DateTime BackorderDate { get; set; }
        [DataMember] public bool IsHeld { get; set; }
        [DataMember] public int Priority { get; set; }
    }
}
