/*
 * Data contract for a product group: its number, code and deleted flag, the pricing levels set at
 * group level, and three general ledger accounts (sales, purchases and closing stock), each
 * carried as a loaded account object rather than a number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.DataObjects.Financials;

namespace Infusion.DataObjects.Products
{
    /// <summary>A group of products.</summary>
    [DataContract]
    public class DOProductGroup
    {
        [DataMember] public int ProductGroupID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public List<DOProductPricingLevel> PricingLevels { get; set; }
        [DataMember] public DOFinAccountGL SalesAccountObject { get; set; }
        [DataMember] public DOFinAccountGL PurchaseAccountObject { get; set; }
        [DataMember] public DOFinAccountGL ClosingStockAccountObject { get; set; }
    }
}
