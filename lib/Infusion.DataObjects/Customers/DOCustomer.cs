using Infusion.DataObjects.Reporting;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    [DataContract]
    public class DOCustomer
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DOContactDetail ContactDetail { get; set; }
        [DataMember] public string CustomerIDNatural { get; set; }
        [DataMember] public string CustomerCode { get; set; }
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
    }
}
