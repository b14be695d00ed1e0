using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    [DataContract]
    public class DOCustomer
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DOContactDetail ContactDetail { get; set; }
    }
}
