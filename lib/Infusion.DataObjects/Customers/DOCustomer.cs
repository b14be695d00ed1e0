using System.Runtime.Serialization;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer.</summary>
    [DataContract]
    public class DOCustomer
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public string CustomerIDNatural { get; set; }
        [DataMember] public string CustomerCode { get; set; }
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
    }
}
