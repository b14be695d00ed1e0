// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public List<DOProductStockSerialResult> SearchProductSerialsPaged(bool searchSerialNumber, bool searchProductCode, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            var products = _server.Store.Table<DOProduct>();
            var matches = _server.Store.Table<DOProductStockSerial>().Select(s => new DOProductStockSerialResult
            {
                ProductStockSerialID = s.ProductStockSerialID,
                SerialNumber = s.SerialNumber,
                ProductReferenceObject = Handed(products.FirstOrDefault(p => p.ProductID == s.ProductIDRef))
            }).Where(r => string.IsNullOrEmpty(filterText)
                || (searchSerialNumber && HoldsText(r.SerialNumber, filterText))
                || (searchProductCode && r.ProductReferenceObject != null && HoldsText(r.ProductReferenceObject.ProductCode, filterText))).ToList();
            totalRowCount = matches.Count;
            return matches.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        private static bool HoldsText(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public List<DOProductSerialHistory> GetProductSerialHistoryList(int productStockSerialID, DateTime fromDate, DateTime toDate)
        {
            return Records.CopyAll(_server.Store.Table<DOProductSerialHistory>().Where(h => h.ProductStockSerialID == productStockSerialID
                && h.TransactionDate >= fromDate && h.TransactionDate <= toDate));
        }

        public DOProductStockSerial CreateProductStockSerial(int productStockID)
        {
            return new DOProductStockSerial { ProductStockID = productStockID };
        }

        public DOProductStocktakeSerial CreateProductStocktakeSerial(int productID, int productStocktakeBatchID)
        {
            return new DOProductStocktakeSerial { ProductID = productID, ProductStocktakeBatchID = productStocktakeBatchID };
        }

        public DOProductStocktake CreateProductStocktakeLocation()
        {
            return new DOProductStocktake();
        }

        public bool ValidateProductComponent(IDOProductComponent component, bool suppressExceptions)
        {
            string refusal = !_server.Store.Table<DOProduct>().Any(p => p.ProductID == component.ComponentID) ? "The component must be a product."
                : HoldsProduct(component.ComponentID, component.ParentID, new HashSet<int>()) ? "A kitset cannot be one of its own components."
                : null;
            if (refusal != null && !suppressExceptions)
                throw new ValidationException(refusal);
            return refusal == null;
        }

        /// <summary>Whether the product is the one sought or holds it among its components, at any depth.</summary>
        private bool HoldsProduct(int productID, int soughtID, HashSet<int> seen)
        {
            return productID == soughtID || (seen.Add(productID) && _server.Store.Table<DOProductComponent>()
                .Where(c => c.ParentID == productID).Any(c => HoldsProduct(c.ComponentID, soughtID, seen)));
        }
    }
}
