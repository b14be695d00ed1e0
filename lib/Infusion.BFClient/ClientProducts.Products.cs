/*
 * Relays product master-data calls to Channel. Groups, sub-groups and types each get the same set
 * of create, save, read, code-uniqueness, can-delete and delete calls. The rest covers locations
 * and bins, barcodes, paged searches, pricing methods and promotions, bulk price and date updates,
 * kitset recosting and price arithmetic. No method caches or alters anything, so every result and
 * out value comes from Channel. The save methods return the object Channel hands back and do not
 * update the argument in this code.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProductGroup CreateProductGroup()
        {
            return Channel.CreateProductGroup();
        }

        public DOProductGroup SaveProductGroup(DOProductGroup productGroup)
        {
            return Channel.SaveProductGroup(productGroup);
        }

        public List<DOProductGroup> GetProductGroups(bool includeDeleted)
        {
            return Channel.GetProductGroups(includeDeleted);
        }

        public DOProductGroup GetProductGroupByGroupID(int productGroupID)
        {
            return Channel.GetProductGroupByGroupID(productGroupID);
        }

        /// <summary>
        /// Sends the group's own ID with the code, the same shape as the sub-group, type, product
        /// and barcode uniqueness checks in this class.
        /// </summary>
        public bool IsProductGroupCodeUnique(string code, int productGroupID)
        {
            return Channel.IsProductGroupCodeUnique(code, productGroupID);
        }

        /// <summary>
        /// suppressExceptions goes through unread, so Channel decides how a refused delete
        /// surfaces, as false or as an exception. DeleteProductGroup does not run this check
        /// itself.
        /// </summary>
        public bool CanDeleteProductGroup(DOProductGroup productGroup, bool suppressExceptions)
        {
            return Channel.CanDeleteProductGroup(productGroup, suppressExceptions);
        }

        public void DeleteProductGroup(DOProductGroup productGroup)
        {
            Channel.DeleteProductGroup(productGroup);
        }

        public DOProductSubGroup CreateProductSubGroup()
        {
            return Channel.CreateProductSubGroup();
        }

        public DOProductSubGroup SaveProductSubGroup(DOProductSubGroup productSubGroup)
        {
            return Channel.SaveProductSubGroup(productSubGroup);
        }

        public List<DOProductSubGroup> GetProductSubGroups(bool includeDeleted)
        {
            return Channel.GetProductSubGroups(includeDeleted);
        }

        public DOProductSubGroup GetProductSubGroupBySubGroupID(int productSubGroupID)
        {
            return Channel.GetProductSubGroupBySubGroupID(productSubGroupID);
        }

        public bool IsProductSubGroupCodeUnique(string code, int productSubGroupID)
        {
            return Channel.IsProductSubGroupCodeUnique(code, productSubGroupID);
        }

        public bool CanDeleteProductSubGroup(DOProductSubGroup productSubGroup, bool suppressExceptions)
        {
            return Channel.CanDeleteProductSubGroup(productSubGroup, suppressExceptions);
        }

        public void DeleteProductSubGroup(DOProductSubGroup productSubGroup)
        {
            Channel.DeleteProductSubGroup(productSubGroup);
        }

        public DOProductType CreateProductType()
        {
            return Channel.CreateProductType();
        }

        public DOProductType SaveProductType(DOProductType productType)
        {
            return Channel.SaveProductType(productType);
        }

        /// <summary>
        /// Leaving includeDeleted out sends false. GetProductGroups and GetProductSubGroups give
        /// their flag no default.
        /// </summary>
        public List<DOProductType> GetProductTypes(bool includeDeleted = false)
        {
            return Channel.GetProductTypes(includeDeleted);
        }

        public DOProductType GetProductTypeByTypeID(int productTypeID)
        {
            return Channel.GetProductTypeByTypeID(productTypeID);
        }

        public bool IsProductTypeCodeUnique(string code, int productTypeID)
        {
            return Channel.IsProductTypeCodeUnique(code, productTypeID);
        }

        public bool CanDeleteProductType(DOProductType productType, bool suppressExceptions)
        {
            return Channel.CanDeleteProductType(productType, suppressExceptions);
        }

        public void DeleteProductType(DOProductType productType)
        {
            Channel.DeleteProductType(productType);
        }

        public DOProductLocation CreateProductLocation()
        {
            return Channel.CreateProductLocation();
        }

        public DOProductLocation SaveProductLocation(DOProductLocation productLocation)
        {
            return Channel.SaveProductLocation(productLocation);
        }

        public DOProductLocation GetProductLocationByProductLocationID(int productLocationID)
        {
            return Channel.GetProductLocationByProductLocationID(productLocationID);
        }

        /// <summary>
        /// Takes the whole DOProductLocation object rather than an ID, such as one from
        /// GetProductLocationByProductLocationID or CreateProductLocation.
        /// </summary>
        public DOProductLocationBin CreateProductLocationBin(DOProductLocation productLocation)
        {
            return Channel.CreateProductLocationBin(productLocation);
        }

        public DOProductLocationBin SaveProductLocationBin(DOProductLocationBin bin)
        {
            return Channel.SaveProductLocationBin(bin);
        }

        public void DeleteProductLocationBin(DOProductLocationBin bin)
        {
            Channel.DeleteProductLocationBin(bin);
        }

        public DOProductBarcode SaveBarcode(DOProductBarcode barcode)
        {
            return Channel.SaveBarcode(barcode);
        }

        public List<DOProductBarcode> GetProductBarcodes(int productID, bool includeDeleted)
        {
            return Channel.GetProductBarcodes(productID, includeDeleted);
        }

        public bool IsBarcodeUnique(string barcode, int barcodeID)
        {
            return Channel.IsBarcodeUnique(barcode, barcodeID);
        }

        /// <summary>
        /// pageIndex and pageSize reach Channel unchanged, and totalCount is filled from Channel's
        /// own out argument. Paging rules, such as whether the first page is 0 or 1, belong to
        /// Channel.
        /// </summary>
        public List<DOProductBarcode> SearchProductBarcodesPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount)
        {
            return Channel.SearchProductBarcodesPaged(includeActive, includeNonActive, searchText, pageIndex, pageSize, out totalCount);
        }

        /// <summary>
        /// Pages the same way as SearchProductBarcodesPaged. productType is a trailing
        /// LookupGridType that comes after the out argument, so positional calls must give it after
        /// totalCount.
        /// </summary>
        public List<DOProduct> SearchProductsPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount, LookupGridType productType)
        {
            return Channel.SearchProductsPaged(includeActive, includeNonActive, searchText, pageIndex, pageSize, out totalCount, productType);
        }

        /// <summary>
        /// The Lite and CustomFull variants differ only in which Channel method they call; both
        /// take just includeDeleted.
        /// </summary>
        public List<DOProductPricingMethod> GetProductPricingMethodsAllLite(bool includeDeleted)
        {
            return Channel.GetProductPricingMethodsAllLite(includeDeleted);
        }

        public List<DOProductPricingMethod> GetProductPricingMethodsCustomFull(bool includeDeleted)
        {
            return Channel.GetProductPricingMethodsCustomFull(includeDeleted);
        }

        public DOProductPricingMethod GetProductPricingMethodByID(int productPricingMethodID)
        {
            return Channel.GetProductPricingMethodByID(productPricingMethodID);
        }

        public DOProductPricingMethod CreateProductPricingMethod()
        {
            return Channel.CreateProductPricingMethod();
        }

        public DOProductPricingMethod SaveProductPricingMethod(DOProductPricingMethod pricingMethod)
        {
            return Channel.SaveProductPricingMethod(pricingMethod);
        }

        public void DeleteProductPricingMethod(DOProductPricingMethod pricingMethod)
        {
            Channel.DeleteProductPricingMethod(pricingMethod);
        }

        public DOProductPricingPromo SaveProductPricingPromo(DOProductPricingPromo promo)
        {
            return Channel.SaveProductPricingPromo(promo);
        }

        /// <summary>
        /// The caller's settings context is sent along with the product, so the update uses
        /// whatever settings object the caller holds rather than any settings read here.
        /// </summary>
        public void UpdateStaticProductPrices(DOProduct product, DOApplicationSettingContext settings)
        {
            Channel.UpdateStaticProductPrices(product, settings);
        }

        /// <summary>
        /// All seventeen arguments go to Channel in the same order. Eight are strings and six are
        /// DateTimes, so two swapped values, e.g. groupCodeFrom and subGroupFrom, still compile.
        /// Keep each From before its To.
        /// </summary>
        public void UpdatePromotionalDates(string productCodeFrom, string productCodeTo, string barcodeFrom, string barcodeTo, string groupCodeFrom, string groupCodeTo, string subGroupFrom, string subGroupTo, DateTime currentFromDateFrom, DateTime currentFromDateTo, DateTime currentToDateFrom, DateTime currentToDateTo, int productTypeID, int priceLevelID, bool includeInactive, DateTime newFromDate, DateTime newToDate)
        {
            Channel.UpdatePromotionalDates(productCodeFrom, productCodeTo, barcodeFrom, barcodeTo, groupCodeFrom, groupCodeTo, subGroupFrom, subGroupTo, currentFromDateFrom, currentFromDateTo, currentToDateFrom, currentToDateTo, productTypeID, priceLevelID, includeInactive, newFromDate, newToDate);
        }

        /// <summary>
        /// recost and recalculate come first in both kitset methods. This one works on a single
        /// kitset; the other sends no product at all.
        /// </summary>
        public void RecostAndCalculateKitset(bool recost, bool recalculate, DOProduct kitset)
        {
            Channel.RecostAndCalculateKitset(recost, recalculate, kitset);
        }

        public void RecostAndCalculateKitsets(bool recost, bool recalculate)
        {
            Channel.RecostAndCalculateKitsets(recost, recalculate);
        }

        /// <summary>
        /// The selling price calculations take and return decimal, while the percentage
        /// calculations below use double. Chaining one into the other needs an explicit conversion,
        /// e.g. (decimal)CalculateMarkupPercentage(price, cost).
        /// </summary>
        public decimal CalculateSellingPriceExclusiveFromMargin(decimal margin, decimal cost)
        {
            return Channel.CalculateSellingPriceExclusiveFromMargin(margin, cost);
        }

        public decimal CalculateSellingPriceExclusiveFromMarkup(decimal markup, decimal cost)
        {
            return Channel.CalculateSellingPriceExclusiveFromMarkup(markup, cost);
        }

        /// <summary>
        /// cost is the second argument in all four calculation methods.
        /// </summary>
        public double CalculateMarkupPercentage(double sellingPrice, double cost)
        {
            return Channel.CalculateMarkupPercentage(sellingPrice, cost);
        }

        public double CalculateMarginPercentage(double sellingPrice, double cost)
        {
            return Channel.CalculateMarginPercentage(sellingPrice, cost);
        }

        /// <summary>
        /// Each of these one-line lookups passes a single code or ID to Channel.
        /// GetProductByProductIDLite sits beside GetProductByProductIDFull, which takes the same
        /// productID.
        /// </summary>
        public DOProduct GetProductByProductCode(string productCode) { return Channel.GetProductByProductCode(productCode); }

        public DOProduct GetProductByProductIDLite(int productID) { return Channel.GetProductByProductIDLite(productID); }

        public DOProductType GetProductTypeByCode(string code) { return Channel.GetProductTypeByCode(code); }

        public DOProductGroup GetProductGroupByCode(string code) { return Channel.GetProductGroupByCode(code); }

        public DOProductSubGroup GetProductSubGroupByCode(string code) { return Channel.GetProductSubGroupByCode(code); }

        /// <summary>
        /// clearCode is passed through untouched. The duplicate is the returned product, and this
        /// method makes no save call of its own.
        /// </summary>
        public DOProduct DuplicateProductByProductCode(string productCode, bool clearCode)
        {
            return Channel.DuplicateProductByProductCode(productCode, clearCode);
        }

        /// <summary>
        /// withDetails goes straight to Channel. The new product comes back as the return value,
        /// and SaveProduct in this class is the call that sends a product to Channel.
        /// </summary>
        public DOProduct CreateProduct(bool withDetails)
        {
            return Channel.CreateProduct(withDetails);
        }
    }
}
