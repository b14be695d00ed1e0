/*
 * Data contract for a product sub-group: its number, code and deleted flag, and the pricing levels
 * set at sub-group level, as DOProductGroup has at group level.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A sub-group of a product group.</summary>
    [DataContract]
    public class DOProductSubGroup
    {
        [DataMember] public int ProductSubGroupID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public List<DOProductPricingLevel> PricingLevels { get; set; }
    }
}
