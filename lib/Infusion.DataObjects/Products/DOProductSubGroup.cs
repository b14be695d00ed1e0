using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product sub group: its code and how its products are priced at each price level.</summary>
    [DataContract]
    public class DOProductSubGroup
    {
        [DataMember] public int ProductSubGroupID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public List<DOProductPricingLevel> PricingLevels { get; set; }
    }
}
