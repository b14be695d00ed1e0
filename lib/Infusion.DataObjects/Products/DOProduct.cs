using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product.</summary>
    [DataContract]
    public class DOProduct
    {
        [DataMember] public int ProductID { get; set; }
        [DataMember] public string ProductCode { get; set; }
        [DataMember] public DOProductInfo ProductInfoObject { get; set; }
        [DataMember] public List<DOProductBalance> Balances { get; set; }
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
    }
}
