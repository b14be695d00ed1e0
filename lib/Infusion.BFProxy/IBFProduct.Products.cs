using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>A new product group, with a pricing level for each product price level.</summary>
        DOProductGroup CreateProductGroup();
        DOProductGroup SaveProductGroup(DOProductGroup productGroup);
        List<DOProductGroup> GetProductGroups(bool includeDeleted);
        DOProductGroup GetProductGroupByGroupID(int productGroupID);
        /// <summary>True when no other product group (than the one of the ID) has the code.</summary>
        bool IsProductGroupCodeUnique(string code, int productGroupID);
        /// <summary>False, or a ValidationException that says why, when products still use the group.</summary>
        bool CanDeleteProductGroup(DOProductGroup productGroup, bool suppressExceptions);
        void DeleteProductGroup(DOProductGroup productGroup);

        DOProductSubGroup CreateProductSubGroup();
        DOProductSubGroup SaveProductSubGroup(DOProductSubGroup productSubGroup);
        List<DOProductSubGroup> GetProductSubGroups(bool includeDeleted);
        DOProductSubGroup GetProductSubGroupBySubGroupID(int productSubGroupID);
        bool IsProductSubGroupCodeUnique(string code, int productSubGroupID);
        bool CanDeleteProductSubGroup(DOProductSubGroup productSubGroup, bool suppressExceptions);
        void DeleteProductSubGroup(DOProductSubGroup productSubGroup);

        DOProductType CreateProductType();
        DOProductType SaveProductType(DOProductType productType);
        List<DOProductType> GetProductTypes(bool includeDeleted = false);
        DOProductType GetProductTypeByTypeID(int productTypeID);
        bool IsProductTypeCodeUnique(string code, int productTypeID);
        bool CanDeleteProductType(DOProductType productType, bool suppressExceptions);
        void DeleteProductType(DOProductType productType);

        DOProductLocation CreateProductLocation();
        /// <summary>Saves the location and returns it as saved, with its bins.</summary>
        DOProductLocation SaveProductLocation(DOProductLocation productLocation);
        DOProductLocation GetProductLocationByProductLocationID(int productLocationID);
        DOProductLocationBin CreateProductLocationBin(DOProductLocation productLocation);
        DOProductLocationBin SaveProductLocationBin(DOProductLocationBin bin);
        void DeleteProductLocationBin(DOProductLocationBin bin);

        DOProductBarcode SaveBarcode(DOProductBarcode barcode);
        /// <summary>The product's barcodes; deleted ones too when includeDeleted.</summary>
        List<DOProductBarcode> GetProductBarcodes(int productID, bool includeDeleted);
        /// <summary>True when no other live barcode (than the one of the ID) reads the same.</summary>
        bool IsBarcodeUnique(string barcode, int barcodeID);
        /// <summary>A page of the live barcodes whose text or product code holds the search text, with their products; totalCount counts all that match.</summary>
        List<DOProductBarcode> SearchProductBarcodesPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount);

        /// <summary>A page of the products whose code or description holds the search text; totalCount counts all that match.</summary>
        List<DOProduct> SearchProductsPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount, LookupGridType productType);

        List<DOProductPricingMethod> GetProductPricingMethodsAllLite(bool includeDeleted);
        List<DOProductPricingMethod> GetProductPricingMethodsCustomFull(bool includeDeleted);
        DOProductPricingMethod GetProductPricingMethodByID(int productPricingMethodID);
        /// <summary>A new custom pricing rule set.</summary>
        DOProductPricingMethod CreateProductPricingMethod();
        DOProductPricingMethod SaveProductPricingMethod(DOProductPricingMethod pricingMethod);
        void DeleteProductPricingMethod(DOProductPricingMethod pricingMethod);

        DOProductPricingPromo SaveProductPricingPromo(DOProductPricingPromo promo);

        /// <summary>Sets the static prices Sell1..Sell8 of the product (of all products when null) to its prices at the price levels the settings name.</summary>
        void UpdateStaticProductPrices(DOProduct product, DOApplicationSettingContext settings);

        /// <summary>
        /// Moves to the new dates the promotions of the price level whose dates lie in the current ranges, for the products in
        /// the code, barcode, group and sub group ranges of the product type (0: any, -1: none), inactive ones when asked.
        /// </summary>
        void UpdatePromotionalDates(string productCodeFrom, string productCodeTo, string barcodeFrom, string barcodeTo,
            string groupCodeFrom, string groupCodeTo, string subGroupFrom, string subGroupTo,
            DateTime currentFromDateFrom, DateTime currentFromDateTo, DateTime currentToDateFrom, DateTime currentToDateTo,
            int productTypeID, int priceLevelID, bool includeInactive, DateTime newFromDate, DateTime newToDate);

        /// <summary>Recosts the kitset from its components' costs and/or recalculates its prices from their prices.</summary>
        void RecostAndCalculateKitset(bool recost, bool recalculate, DOProduct kitset);
        void RecostAndCalculateKitsets(bool recost, bool recalculate);

        decimal CalculateSellingPriceExclusiveFromMargin(decimal margin, decimal cost);
        decimal CalculateSellingPriceExclusiveFromMarkup(decimal markup, decimal cost);
        double CalculateMarkupPercentage(double sellingPrice, double cost);
        double CalculateMarginPercentage(double sellingPrice, double cost);

        /// <summary>The product of the code, or null.</summary>
        DOProduct GetProductByProductCode(string productCode);

        /// <summary>The product of the ID, or null.</summary>
        DOProduct GetProductByProductIDLite(int productID);

        DOProductType GetProductTypeByCode(string code);

        DOProductGroup GetProductGroupByCode(string code);

        DOProductSubGroup GetProductSubGroupByCode(string code);

        /// <summary>A copy of the product to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOProduct DuplicateProductByProductCode(string productCode, bool clearCode);

        /// <summary>A new product, not saved yet; with its lists (balances, pricing levels, barcodes, images, documents, custom fields) empty rather than missing when asked.</summary>
        DOProduct CreateProduct(bool withDetails);
    }
}
