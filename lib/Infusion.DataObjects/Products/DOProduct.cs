/*
 * A product's full record as a data contract built on DOBase. It covers codes, grouping, costs,
 * eight sell prices, kitset settings, stock and serial-number tracking, notes, barcodes, files,
 * custom fields, and its sales, purchase and closing-stock ledger accounts. Group, subgroup and
 * type each come both as an id and as a nested object, and nothing here keeps the two in step.
 * IDOProductComponent refers to DOProduct twice, as ComponentObject and ProductObject.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product.</summary>
    [DataContract]
    public class DOProduct : DOBase
    {
        /// <summary>
        /// ProductID is stored as the ParentID and ComponentID of kitset component rows.
        /// </summary>
        [DataMember] public int ProductID { get; set; }
        [DataMember] public string ProductCode { get; set; }
        [DataMember] public DOProductInfo ProductInfoObject { get; set; }
        [DataMember] public List<DOProductBalance> Balances { get; set; }
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsKitset { get; set; }
        [DataMember] public int ProductGroupID { get; set; }
        [DataMember] public int ProductSubGroupID { get; set; }
        [DataMember] public int ProductTypeID { get; set; }
        /// <summary>
        /// Costs and sell prices are decimal, so money keeps exact base-ten values, while Weight
        /// and Volume are doubles.
        /// </summary>
        [DataMember] public decimal AverageLandedCost { get; set; }
        [DataMember] public decimal LatestLandedCost { get; set; }
        /// <summary>
        /// PricingLevels is declared as an IList, while the other collections here are Lists.
        /// </summary>
        [DataMember] public IList<DOProductPricingLevel> PricingLevels { get; set; }
        /// <summary>
        /// Sell1 to Sell8 are eight fixed price slots, and they are separate members from
        /// PricingLevels.
        /// </summary>
        [DataMember] public decimal Sell1 { get; set; }
        [DataMember] public decimal Sell2 { get; set; }
        [DataMember] public decimal Sell3 { get; set; }
        [DataMember] public decimal Sell4 { get; set; }
        [DataMember] public decimal Sell5 { get; set; }
        [DataMember] public decimal Sell6 { get; set; }
        [DataMember] public decimal Sell7 { get; set; }
        [DataMember] public decimal Sell8 { get; set; }
        [DataMember] public DOProductType ProductTypeObject { get; set; }
        [DataMember] public DOProductGroup ProductGroupObject { get; set; }
        [DataMember] public DOProductSubGroup ProductSubGroupObject { get; set; }
        /// <summary>
        /// IsKitset and KitsetType are separate members, and setting one does not change the other.
        /// </summary>
        [DataMember] public ProductKitsetType KitsetType { get; set; }
        [DataMember] public bool StopAllSales { get; set; }
        [DataMember] public bool TrackQuantities { get; set; }
        /// <summary>
        /// Serial numbers are tracked by two separate flags, one for purchases and one for sales,
        /// so a product can track one side without the other.
        /// </summary>
        [DataMember] public bool TrackPurchasedSerialNumbers { get; set; }
        [DataMember] public bool TrackSoldSerialNumbers { get; set; }
        [DataMember] public bool AllowMultipleQtySerialNum { get; set; }
        [DataMember] public string PublicNotes { get; set; }
        [DataMember] public string InternalNotes { get; set; }
        [DataMember] public string PromptNotes { get; set; }
        /// <summary>
        /// PrimaryBarcode is its own member, apart from the Barcodes list.
        /// </summary>
        [DataMember] public DOProductBarcode PrimaryBarcode { get; set; }
        [DataMember] public List<DOProductBarcode> Barcodes { get; set; }
        [DataMember] public List<DOResource> Thumbnails { get; set; }
        [DataMember] public List<DOResource> Documents { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public DOFinAccountGL SalesAccountObject { get; set; }
        [DataMember] public DOFinAccountGL PurchaseAccountObject { get; set; }
        [DataMember] public DOFinAccountGL ClosingStockAccountObject { get; set; }
        [DataMember] public int SellTaxGroupID { get; set; }
        [DataMember] public string SerialNumberKitsetRoot { get; set; }
        [DataMember] public bool AllowDiscounts { get; set; }
        [DataMember] public decimal AveragePurchaseCost { get; set; }
        [DataMember] public bool UseDimensions { get; set; }
        [DataMember] public double Weight { get; set; }
        [DataMember] public double Volume { get; set; }
        /// <summary>
        /// IsDeleted and IsActive are separate flags, so a product can be inactive without being
        /// deleted.
        /// </summary>
        [DataMember] public bool IsDeleted { get; set; }
    }
}
