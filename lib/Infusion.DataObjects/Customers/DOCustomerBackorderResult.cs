using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A backorder as the backorder lists show it.</summary>
    [DataContract]
    public class DOCustomerBackorderResult
    {
        [DataMember] public int BackorderID { get; set; }
        [DataMember] public int ProductTransactionLineID { get; set; }
        [DataMember] public bool IsHeld { get; set; }
    }
}
