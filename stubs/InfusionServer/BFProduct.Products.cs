// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Transient;
using Infusion.CommonUtilities.Helpers;

namespace InfusionServer
{
    public partial class BFProduct
    {
        private List<T> Table<T>()
        {
            return _server.Store.Table<T>();
        }

        #region Groups, sub groups and types

        public DOProductGroup CreateProductGroup()
        {
            return new DOProductGroup { PricingLevels = NewPricingLevels() };
        }

        public DOProductGroup SaveProductGroup(DOProductGroup productGroup)
        {
            return Table<DOProductGroup>().Save(productGroup, g => g.ProductGroupID, (g, id) => g.ProductGroupID = id);
        }

        public List<DOProductGroup> GetProductGroups(bool includeDeleted)
        {
            return Table<DOProductGroup>().Where(g => includeDeleted || !g.IsDeleted).CopyAll();
        }

        public DOProductGroup GetProductGroupByGroupID(int productGroupID)
        {
            return Records.Copy(Table<DOProductGroup>().FirstOrDefault(g => g.ProductGroupID == productGroupID));
        }

        public bool IsProductGroupCodeUnique(string code, int productGroupID)
        {
            return !Table<DOProductGroup>().Any(g => g.ProductGroupID != productGroupID && SameCode(g.Code, code));
        }

        public bool CanDeleteProductGroup(DOProductGroup productGroup, bool suppressExceptions)
        {
            return CanDelete("group", productGroup.Code, p => p.ProductGroupID == productGroup.ProductGroupID, suppressExceptions);
        }

        public void DeleteProductGroup(DOProductGroup productGroup)
        {
            Table<DOProductGroup>().RemoveAll(g => g.ProductGroupID == productGroup.ProductGroupID);
        }

        public DOProductSubGroup CreateProductSubGroup()
        {
            return new DOProductSubGroup { PricingLevels = NewPricingLevels() };
        }

        public DOProductSubGroup SaveProductSubGroup(DOProductSubGroup productSubGroup)
        {
            return Table<DOProductSubGroup>().Save(productSubGroup, g => g.ProductSubGroupID, (g, id) => g.ProductSubGroupID = id);
        }

        public List<DOProductSubGroup> GetProductSubGroups(bool includeDeleted)
        {
            return Table<DOProductSubGroup>().Where(g => includeDeleted || !g.IsDeleted).CopyAll();
        }

        public DOProductSubGroup GetProductSubGroupBySubGroupID(int productSubGroupID)
        {
            return Records.Copy(Table<DOProductSubGroup>().FirstOrDefault(g => g.ProductSubGroupID == productSubGroupID));
        }

        public bool IsProductSubGroupCodeUnique(string code, int productSubGroupID)
        {
            return !Table<DOProductSubGroup>().Any(g => g.ProductSubGroupID != productSubGroupID && SameCode(g.Code, code));
        }

        public bool CanDeleteProductSubGroup(DOProductSubGroup productSubGroup, bool suppressExceptions)
        {
            return CanDelete("sub group", productSubGroup.Code, p => p.ProductSubGroupID == productSubGroup.ProductSubGroupID, suppressExceptions);
        }

        public void DeleteProductSubGroup(DOProductSubGroup productSubGroup)
        {
            Table<DOProductSubGroup>().RemoveAll(g => g.ProductSubGroupID == productSubGroup.ProductSubGroupID);
        }

        public DOProductType CreateProductType()
        {
            return new DOProductType { PricingLevels = NewPricingLevels() };
        }

        public DOProductType SaveProductType(DOProductType productType)
        {
            return Table<DOProductType>().Save(productType, t => t.ProductTypeID, (t, id) => t.ProductTypeID = id);
        }

        public List<DOProductType> GetProductTypes(bool includeDeleted = false)
        {
            return Table<DOProductType>().Where(t => includeDeleted || !t.IsDeleted).CopyAll();
        }

        public DOProductType GetProductTypeByTypeID(int productTypeID)
        {
            return Records.Copy(Table<DOProductType>().FirstOrDefault(t => t.ProductTypeID == productTypeID));
        }

        public bool IsProductTypeCodeUnique(string code, int productTypeID)
        {
            return !Table<DOProductType>().Any(t => t.ProductTypeID != productTypeID && SameCode(t.Code, code));
        }

        public bool CanDeleteProductType(DOProductType productType, bool suppressExceptions)
        {
            return CanDelete("type", productType.Code, p => p.ProductTypeID == productType.ProductTypeID, suppressExceptions);
        }

        public void DeleteProductType(DOProductType productType)
        {
            Table<DOProductType>().RemoveAll(t => t.ProductTypeID == productType.ProductTypeID);
        }

        /// <summary>A pricing level for each live product price level, priced by the first pricing method (none without one).</summary>
        private List<DOProductPricingLevel> NewPricingLevels()
        {
            var method = Table<DOProductPricingMethod>().OrderBy(m => m.ProductPricingMethodID).FirstOrDefault();
            if (method == null)
                return new List<DOProductPricingLevel>();
            return Table<DOLookupExternal>()
                .Where(l => l.Collection == LookupExternal.ProductPricingLevel && l.IsActive && !l.IsDeleted)
                .Select(l => new DOProductPricingLevel { LookupExternalObject = Records.Copy(l), PricingMethodID = method.ProductPricingMethodID })
                .ToList();
        }

        private bool CanDelete(string what, string code, Func<DOProduct, bool> uses, bool suppressExceptions)
        {
            int users = Table<DOProduct>().Count(uses);
            if (users == 0)
                return true;
            if (suppressExceptions)
                return false;
            throw new ValidationException(string.Format("The product {0} {1} is used by {2} product(s) and can't be deleted.", what, code, users));
        }

        private static bool SameCode(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Locations

        public DOProductLocation CreateProductLocation()
        {
            return new DOProductLocation { BinLocations = new List<DOProductLocationBin>() };
        }

        public DOProductLocation SaveProductLocation(DOProductLocation productLocation)
        {
            productLocation = Records.Copy(productLocation);
            productLocation.BinLocations = null;
            return WithBins(Table<DOProductLocation>().Save(productLocation, l => l.ProductLocationID, (l, id) => l.ProductLocationID = id));
        }

        public DOProductLocation GetProductLocationByProductLocationID(int productLocationID)
        {
            var location = Records.Copy(Table<DOProductLocation>().FirstOrDefault(l => l.ProductLocationID == productLocationID));
            return location == null ? null : WithBins(location);
        }

        public DOProductLocationBin CreateProductLocationBin(DOProductLocation productLocation)
        {
            return new DOProductLocationBin { ProductLocationID = productLocation.ProductLocationID };
        }

        public DOProductLocationBin SaveProductLocationBin(DOProductLocationBin bin)
        {
            return Table<DOProductLocationBin>().Save(bin, b => b.ProductLocationBinID, (b, id) => b.ProductLocationBinID = id);
        }

        public void DeleteProductLocationBin(DOProductLocationBin bin)
        {
            Table<DOProductLocationBin>().RemoveAll(b => b.ProductLocationBinID == bin.ProductLocationBinID);
        }

        private DOProductLocation WithBins(DOProductLocation location)
        {
            location.BinLocations = Table<DOProductLocationBin>().Where(b => b.ProductLocationID == location.ProductLocationID).CopyAll();
            return location;
        }

        #endregion

        #region Barcodes and searches

        public DOProductBarcode SaveBarcode(DOProductBarcode barcode)
        {
            barcode = Records.Copy(barcode);
            barcode.ProductObject = null;
            return Table<DOProductBarcode>().Save(barcode, b => b.BarcodeID, (b, id) => b.BarcodeID = id);
        }

        public List<DOProductBarcode> GetProductBarcodes(int productID, bool includeDeleted)
        {
            return Table<DOProductBarcode>().Where(b => b.ProductID == productID && (includeDeleted || !b.IsDeleted)).CopyAll();
        }

        public bool IsBarcodeUnique(string barcode, int barcodeID)
        {
            return !Table<DOProductBarcode>().Any(b => !b.IsDeleted && b.BarcodeID != barcodeID && b.Barcode == barcode);
        }

        public List<DOProductBarcode> SearchProductBarcodesPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount)
        {
            var found = (from b in Table<DOProductBarcode>()
                         join p in Table<DOProduct>() on b.ProductID equals p.ProductID
                         where !b.IsDeleted && (p.IsActive ? includeActive : includeNonActive)
                               && (Holds(b.Barcode, searchText) || Holds(p.ProductCode, searchText))
                         select new { b, p }).ToList();
            totalCount = found.Count;
            return found.Skip(pageIndex * pageSize).Take(pageSize).Select(x =>
            {
                var barcode = Records.Copy(x.b);
                barcode.ProductObject = Handed(x.p);
                return barcode;
            }).ToList();
        }

        public List<DOProduct> SearchProductsPaged(bool includeActive, bool includeNonActive, string searchText, int pageIndex, int pageSize, out long totalCount, LookupGridType productType)
        {
            var found = Table<DOProduct>().Where(p => (p.IsActive ? includeActive : includeNonActive)
                && (Holds(p.ProductCode, searchText) || Holds(p.Description, searchText))).ToList();
            totalCount = found.Count;
            return found.Skip(pageIndex * pageSize).Take(pageSize).Select(Handed).ToList();
        }

        private static bool Holds(string value, string searchText)
        {
            return string.IsNullOrEmpty(searchText) || (value ?? string.Empty).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Pricing

        public List<DOProductPricingMethod> GetProductPricingMethodsAllLite(bool includeDeleted)
        {
            return Table<DOProductPricingMethod>().CopyAll();
        }

        public List<DOProductPricingMethod> GetProductPricingMethodsCustomFull(bool includeDeleted)
        {
            return Table<DOProductPricingMethod>().Where(m => m.IsCustom).CopyAll();
        }

        public DOProductPricingMethod GetProductPricingMethodByID(int productPricingMethodID)
        {
            return Records.Copy(Table<DOProductPricingMethod>().FirstOrDefault(m => m.ProductPricingMethodID == productPricingMethodID));
        }

        public DOProductPricingMethod CreateProductPricingMethod()
        {
            return new DOProductPricingMethod { IsCustom = true };
        }

        public DOProductPricingMethod SaveProductPricingMethod(DOProductPricingMethod pricingMethod)
        {
            return Table<DOProductPricingMethod>().Save(pricingMethod, m => m.ProductPricingMethodID, (m, id) => m.ProductPricingMethodID = id);
        }

        public void DeleteProductPricingMethod(DOProductPricingMethod pricingMethod)
        {
            Table<DOProductPricingMethod>().RemoveAll(m => m.ProductPricingMethodID == pricingMethod.ProductPricingMethodID);
        }

        public DOProductPricingPromo SaveProductPricingPromo(DOProductPricingPromo promo)
        {
            return Table<DOProductPricingPromo>().Save(promo, p => p.PricingPromoID, (p, id) => p.PricingPromoID = id);
        }

        public void UpdateStaticProductPrices(DOProduct product, DOApplicationSettingContext settings)
        {
            foreach (var p in Table<DOProduct>().Where(p => product == null || p.ProductID == product.ProductID))
            {
                p.Sell1 = PriceAt(p, settings.Products_Price1);
                p.Sell2 = PriceAt(p, settings.Products_Price2);
                p.Sell3 = PriceAt(p, settings.Products_Price3);
                p.Sell4 = PriceAt(p, settings.Products_Price4);
                p.Sell5 = PriceAt(p, settings.Products_Price5);
                p.Sell6 = PriceAt(p, settings.Products_Price6);
                p.Sell7 = PriceAt(p, settings.Products_Price7);
                p.Sell8 = PriceAt(p, settings.Products_Price8);
            }
        }

        public void UpdatePromotionalDates(string productCodeFrom, string productCodeTo, string barcodeFrom, string barcodeTo,
            string groupCodeFrom, string groupCodeTo, string subGroupFrom, string subGroupTo,
            DateTime currentFromDateFrom, DateTime currentFromDateTo, DateTime currentToDateFrom, DateTime currentToDateTo,
            int productTypeID, int priceLevelID, bool includeInactive, DateTime newFromDate, DateTime newToDate)
        {
            var levels = new HashSet<int>(
                from p in Table<DOProduct>()
                where (includeInactive || p.IsActive)
                      && (productTypeID == 0 || p.ProductTypeID == Math.Max(productTypeID, 0))
                      && InRange(p.ProductCode, productCodeFrom, productCodeTo)
                      && BarcodesOf(p).Any(b => InRange(b, barcodeFrom, barcodeTo))
                      && InRange(CodeOf(Table<DOProductGroup>().FirstOrDefault(g => g.ProductGroupID == p.ProductGroupID)), groupCodeFrom, groupCodeTo)
                      && InRange(CodeOf(Table<DOProductSubGroup>().FirstOrDefault(g => g.ProductSubGroupID == p.ProductSubGroupID)), subGroupFrom, subGroupTo)
                from l in p.PricingLevels ?? new List<DOProductPricingLevel>()
                where l.LookupExternalObject != null && l.LookupExternalObject.LookupID == priceLevelID
                select l.PricingLevelID);
            foreach (var promo in Table<DOProductPricingPromo>().Where(pr => levels.Contains(pr.PricingLevelID)
                && pr.FromDate.Date >= currentFromDateFrom.Date && pr.FromDate.Date <= currentFromDateTo.Date
                && pr.ToDate.Date >= currentToDateFrom.Date && pr.ToDate.Date <= currentToDateTo.Date))
            {
                promo.FromDate = newFromDate;
                promo.ToDate = newToDate;
            }
        }

        public void RecostAndCalculateKitset(bool recost, bool recalculate, DOProduct kitset)
        {
            Reprice(Table<DOProduct>().First(p => p.ProductID == kitset.ProductID), recost, recalculate);
        }

        public void RecostAndCalculateKitsets(bool recost, bool recalculate)
        {
            foreach (var kitset in Table<DOProduct>().Where(p => p.IsKitset).ToList())
                Reprice(kitset, recost, recalculate);
        }

        public decimal CalculateSellingPriceExclusiveFromMargin(decimal margin, decimal cost)
        {
            return cost * 100 / (100 - margin);
        }

        public decimal CalculateSellingPriceExclusiveFromMarkup(decimal markup, decimal cost)
        {
            return cost * (100 + markup) / 100;
        }

        /// <summary>The markup of the price on the cost, in percent (0 without a cost).</summary>
        public double CalculateMarkupPercentage(double sellingPrice, double cost)
        {
            return cost == 0 ? 0 : (sellingPrice - cost) * 100 / cost;
        }

        /// <summary>The margin of the cost in the price, in percent (0 without a price).</summary>
        public double CalculateMarginPercentage(double sellingPrice, double cost)
        {
            return sellingPrice == 0 ? 0 : (sellingPrice - cost) * 100 / sellingPrice;
        }

        /// <summary>Sets the kitset's costs to the sums of its components' costs, and its prices to the sums of their prices at each level.</summary>
        private void Reprice(DOProduct kitset, bool recost, bool recalculate)
        {
            var parts = (from c in Table<DOProductComponent>()
                         where c.ParentID == kitset.ProductID
                         join p in Table<DOProduct>() on c.ComponentID equals p.ProductID
                         select new { c.Quantity, Product = p }).ToList();
            if (recost)
            {
                kitset.LatestLandedCost = parts.Sum(x => x.Quantity * x.Product.LatestLandedCost);
                kitset.AverageLandedCost = parts.Sum(x => x.Quantity * x.Product.AverageLandedCost);
            }
            if (recalculate && kitset.PricingLevels != null)
            {
                foreach (var level in kitset.PricingLevels.Where(l => l.LookupExternalObject != null))
                    level.PriceExclusive = parts.Sum(x => x.Quantity * PriceAt(x.Product, level.LookupExternalObject.LookupID));
            }
        }

        private static decimal PriceAt(DOProduct product, int priceLevelID)
        {
            var level = (product.PricingLevels ?? new List<DOProductPricingLevel>())
                .FirstOrDefault(l => l.LookupExternalObject != null && l.LookupExternalObject.LookupID == priceLevelID);
            return level == null ? 0 : level.PriceExclusive;
        }

        private IEnumerable<string> BarcodesOf(DOProduct product)
        {
            var barcodes = Table<DOProductBarcode>().Where(b => b.ProductID == product.ProductID && !b.IsDeleted).Select(b => b.Barcode).ToList();
            return barcodes.Count == 0 ? new List<string> { string.Empty } : barcodes;
        }

        private static string CodeOf(DOProductGroup group)
        {
            return group == null ? string.Empty : group.Code;
        }

        private static string CodeOf(DOProductSubGroup subGroup)
        {
            return subGroup == null ? string.Empty : subGroup.Code;
        }

        /// <summary>Whether the code lies from..to (either end open when empty).</summary>
        private static bool InRange(string value, string from, string to)
        {
            value = value ?? string.Empty;
            return string.Compare(value, from ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0
                && (string.IsNullOrEmpty(to) || string.Compare(value, to, StringComparison.OrdinalIgnoreCase) <= 0);
        }

        #endregion

        public DOProduct GetProductByProductCode(string productCode)
        {
            return Handed(Table<DOProduct>().FirstOrDefault(p => SameCode(p.ProductCode, productCode)));
        }

        public DOProduct GetProductByProductIDLite(int productID)
        {
            return Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == productID));
        }

        public DOProductType GetProductTypeByCode(string code)
        {
            return Records.Copy(Table<DOProductType>().FirstOrDefault(t => SameCode(t.Code, code)));
        }

        public DOProductGroup GetProductGroupByCode(string code)
        {
            return Records.Copy(Table<DOProductGroup>().FirstOrDefault(g => SameCode(g.Code, code)));
        }

        public DOProductSubGroup GetProductSubGroupByCode(string code)
        {
            return Records.Copy(Table<DOProductSubGroup>().FirstOrDefault(g => SameCode(g.Code, code)));
        }

        public DOProduct DuplicateProductByProductCode(string productCode, bool clearCode)
        {
            DOProduct product = Table<DOProduct>().FirstOrDefault(p => SameCode(p.ProductCode, productCode));
            if (product == null)
                return null;
            DOProduct copy = product.DeepClone();
            copy.ProductID = 0;
            copy.ProductInfoObject = new DOProductInfo();
            if (clearCode)
                copy.ProductCode = string.Empty;
            return copy;
        }

        public DOProduct CreateProduct(bool withDetails)
        {
            var product = new DOProduct { PromptNotes = string.Empty, ProductInfoObject = new DOProductInfo() };
            if (withDetails)
            {
                product.Balances = new List<DOProductBalance>();
                product.PricingLevels = NewPricingLevels();
                product.Barcodes = new List<DOProductBarcode>();
                product.Thumbnails = new List<DOResource>();
                product.Documents = new List<DOResource>();
                product.CustomFields = new List<DOCustomFieldValue>();
            }
            return product;
        }
    }
}
