/*
 * Holds one contract price for a customer. ContractRateEntityType tells what kind of catalogue
 * entry EntityID names, and four object members, one for each kind of entry, are carried beside
 * it; nothing here checks that only the matching one is set.
 */
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer's agreed price (a fixed rate or a percentage) for a product or a part of the catalogue.</summary>
    [DataContract]
    public class DOCustomerContractRate
    {
        [DataMember] public int CustomerContractRateID { get; set; }
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public ProductPricingLevelType ContractRateEntityType { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public string Code { get; set; }
        /// <summary>
        /// FixedRate and PercentageRate are both carried, and nothing here says which of the two
        /// applies.
        /// </summary>
        [DataMember] public decimal FixedRate { get; set; }
        [DataMember] public decimal PercentageRate { get; set; }
        [DataMember] public CustomerContractRatePercentType PercentageType { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public DOProductType ProductTypeObject { get; set; }
        [DataMember] public DOProductGroup ProductGroupObject { get; set; }
        [DataMember] public DOProductSubGroup ProductSubGroupObject { get; set; }
    }
}
