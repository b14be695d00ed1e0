/*
 * Data contract for one line of a stock transaction or sale, whose kind TransactionLineType gives.
 * The product is given by number, code, description and loaded object, along with its serials, tax
 * group and tax rate. A line may also carry a quantity build-up (IsQuantityBuildup with
 * QuantityBuildups), its own kitset make-up in CustomBuildups, and trade-in details. Recalculate
 * is the only logic.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;

namespace Infusion.DataObjects.Products
{
    /// <summary>A line of a stock transaction or of a sale (a product, a note, a subtotal, a trade-in...).</summary>
    [DataContract]
    public class DOProductTransactionLine
    {

        [DataMember] public int ProductTransactionLineID { get; set; }
        [DataMember] public int ProductTransactionID { get; set; }
        [DataMember] public int ProductIDReference { get; set; }
        [DataMember] public double Quantity { get; set; }
        [DataMember] public decimal BackOrderQuantity { get; set; }
        [DataMember] public string ProductCode { get; set; }
        [DataMember] public DOProduct ProductObject { get; set; }
        [DataMember] public List<DOProductStockSerial> StockSerials { get; set; }
        [DataMember] public ProductTransactionLineType TransactionLineType { get; set; }
        [DataMember] public string ProductDescription { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public double Cost { get; set; }
        [DataMember] public double Rate { get; set; }
        [DataMember] public double TransactionLineTotal { get; set; }
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public DOFinTaxRate TaxRateObject { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public double Sequence { get; set; }
        [DataMember] public double DiscountPercentage { get; set; }
        [DataMember] public bool IsQuantityBuildup { get; set; }
        [DataMember] public List<DOProductQuantityBuildup> QuantityBuildups { get; set; }
        [DataMember] public string TradeInDescription { get; set; }
        [DataMember] public decimal TradeInValueIncludingTax { get; set; }
        [DataMember] public List<DOProductComponentCustom> CustomBuildups { get; set; }

        /// <summary>The line's total at its rate and quantity, less its discount.</summary>
        public void Recalculate()
        {
            // The total is stored rather than worked out on read, so this must be called after
            // Rate, Quantity or DiscountPercentage changes. For example, rate 12.50, quantity 4
            // and discount 10 give 12.5 × 4 × 90 / 100 = 45, and a discount of 100 gives 0. Cost
            // and tax play no part, and the result is not rounded.
            TransactionLineTotal = Rate * Quantity * (100 - DiscountPercentage) / 100;
        }
    }
}
