// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfusionServer
{
    public partial class BFProduct
    {
        public DOProduct GetProductByProductIDFull(int productID)
        {
            return Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == productID));
        }

        public void SaveProduct(DOProduct product)
        {
            if (product.ProductTypeObject != null) product.ProductTypeID = product.ProductTypeObject.ProductTypeID;
            if (product.ProductGroupObject != null) product.ProductGroupID = product.ProductGroupObject.ProductGroupID;
            if (product.ProductSubGroupObject != null) product.ProductSubGroupID = product.ProductSubGroupObject.ProductSubGroupID;
            ChangeLog.Record(_server.Store, product);
            Table<DOProduct>().Save(product, p => p.ProductID, (p, id) => p.ProductID = id);
            // The screen points each pricing level back at its product; the stored levels hold no such loop, which no copy could serialize.
            foreach (DOProductPricingLevel level in Table<DOProduct>().Single(p => p.ProductID == product.ProductID).PricingLevels ?? new List<DOProductPricingLevel>())
                level.ProductObject = null;
        }

        public bool IsProductCodeUnique(string productCode, int productID)
        {
            return !Table<DOProduct>().Any(p => p.ProductID != productID && SameCode(p.ProductCode, productCode));
        }

        public List<DOProductPricingLevel> GetProductPricingLevelDefaults(List<DOProductPricingLevel> pricingLevels, int productTypeID, int productGroupID, int productSubGroupID)
        {
            List<DOProductPricingLevel> defaults =
                productSubGroupID > 0 ? Table<DOProductSubGroup>().Where(g => g.ProductSubGroupID == productSubGroupID).Select(g => g.PricingLevels).FirstOrDefault()
                : productGroupID > 0 ? Table<DOProductGroup>().Where(g => g.ProductGroupID == productGroupID).Select(g => g.PricingLevels).FirstOrDefault()
                : Table<DOProductType>().Where(t => t.ProductTypeID == productTypeID).Select(t => t.PricingLevels).FirstOrDefault();
            foreach (DOProductPricingLevel level in pricingLevels.Where(l => l.LookupExternalObject != null))
            {
                DOProductPricingLevel source = (defaults ?? new List<DOProductPricingLevel>())
                    .FirstOrDefault(d => d.LookupExternalObject != null && d.LookupExternalObject.LookupID == level.LookupExternalObject.LookupID);
                if (source != null)
                    level.PricingMethodID = source.PricingMethodID;
            }
            return pricingLevels;
        }

        public DOProductPricingLevel RecalculatePricingLevel(DOProductPricingLevel pricingLevel)
        {
            DOProductPricingLevel level = Records.Copy(pricingLevel);
            decimal cost = level.ProductObject.LatestLandedCost;
            decimal taxRate = (decimal)((IBFAdmin)_server.GetService(typeof(IBFAdmin))).GetCurrentTaxRate(DateTime.Now, null);
            level.PriceInclusive = Math.Round(level.PriceExclusive * (100 + taxRate) / 100, 2);
            level.MarginDecimal = level.PriceExclusive == 0 ? 0 : (level.PriceExclusive - cost) * 100 / level.PriceExclusive;
            level.MarkupDecimal = cost == 0 ? 0 : (level.PriceExclusive - cost) * 100 / cost;
            return level;
        }

        public bool IsProductAllocated(int productID)
        {
            var live = new HashSet<int>(Table<DOProductTransaction>()
                .Where(t => !t.IsDeleted && t.PostedDate <= GlobalConstants.MinimumDate && t.TransactionType == ProductTransactionType.SaleOrInvoice)
                .Select(t => t.ProductTransactionID));
            return Table<DOProductTransactionLine>().Any(l => l.ProductIDReference == productID && live.Contains(l.ProductTransactionID));
        }

        public DOProductPricingPromo CreateProductPricingPromo(int pricingLevelID)
        {
            return new DOProductPricingPromo { PricingLevelID = pricingLevelID, FromDate = DateTime.Today, ToDate = DateTime.Today };
        }

        public List<DOProductPricingPromo> GetProductPricingPromosByEntityID(int pricingLevelID, int entityID, ProductPricingLevelType entityType, bool includeDeleted)
        {
            return Table<DOProductPricingPromo>().Where(p => p.PricingLevelID == pricingLevelID).CopyAll();
        }

        public DOProductComponent CreateProductComponent(int parentID, int componentID)
        {
            return new DOProductComponent { ParentID = parentID, ComponentID = componentID, ComponentObject = Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == componentID)) };
        }

        public DOProductComponent SaveProductComponent(DOProductComponent productComponent)
        {
            ValidateProductComponent(productComponent, false);
            // The kitset tab gives the component its screen's product, whose pricing levels point back at it: the stored
            // component holds no such loop, which no copy could serialize (the tab's reads hand the product back).
            DOProductComponent stored = Records.Copy(productComponent);
            stored.ProductObject = null;
            DOProductComponent saved = Records.Copy(productComponent);
            saved.ProductComponentID = Table<DOProductComponent>().Save(stored, c => c.ProductComponentID, (c, id) => c.ProductComponentID = id).ProductComponentID;
            return saved;
        }

        public void DeleteProductComponent(DOProductComponent productComponent)
        {
            Table<DOProductComponent>().RemoveAll(c => c.ProductComponentID == productComponent.ProductComponentID);
        }

        public List<IDOProductComponent> GetProductComponentsByProductID(bool includeDeleted, int productID)
        {
            return Table<DOProductComponent>().Where(c => c.ParentID == productID).Select(c => (IDOProductComponent)WithProducts(Records.Copy(c))).ToList();
        }

        public DOProductComponentCustom CreateProductComponentCustom(int parentID, int componentID)
        {
            return new DOProductComponentCustom { ParentID = parentID, ComponentID = componentID };
        }

        public void SaveProductComponentCustom(DOProductComponentCustom component)
        {
            Table<DOProductComponentCustom>().RemoveAll(c => c.TransactionLineID == component.TransactionLineID && c.ParentID == component.ParentID && c.ComponentID == component.ComponentID);
            Table<DOProductComponentCustom>().Add(Records.Copy(component));
        }

        public List<IDOProductComponent> GetProductComponentsCustomByProductID(bool includeDeleted, int productID, int transactionLineID)
        {
            return Table<DOProductComponentCustom>().Where(c => c.ParentID == productID && c.TransactionLineID == transactionLineID)
                .Select(c => (IDOProductComponent)WithProducts(Records.Copy(c))).ToList();
        }

        public void DeleteProductComponentCustomByParentProductID(int productID, int transactionLineID)
        {
            Table<DOProductComponentCustom>().RemoveAll(c => c.ParentID == productID && c.TransactionLineID == transactionLineID);
        }

        public List<DOProductComponentCustom> DeleteProductComponentCustomRecursive(int transactionLineID, int parentID, int componentID)
        {
            var removed = Table<DOProductComponentCustom>().Where(c => c.TransactionLineID == transactionLineID && c.ParentID == parentID && c.ComponentID == componentID).ToList();
            while (removed.Count > 0)
            {
                var parents = new HashSet<int>(removed.Select(c => c.ComponentID));
                Table<DOProductComponentCustom>().RemoveAll(removed.Contains);
                removed = Table<DOProductComponentCustom>().Where(c => c.TransactionLineID == transactionLineID && parents.Contains(c.ParentID)).ToList();
            }
            return Table<DOProductComponentCustom>().Where(c => c.TransactionLineID == transactionLineID).CopyAll();
        }

        public List<DOProductStockSerial> GetProductStockSerialByLocationAndProductID(int productLocationID, int productID)
        {
            return (from serial in Table<DOProductStockSerial>()
                    join stock in Table<DOProductStock>() on serial.ProductStockID equals stock.ProductStockID
                    where stock.ProductLocationID == productLocationID && stock.ProductID == productID
                    select WithStock(Records.Copy(serial), stock)).ToList();
        }

        private T WithProducts<T>(T component) where T : IDOProductComponent
        {
            component.ProductObject = Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == component.ParentID));
            component.ComponentObject = Handed(Table<DOProduct>().FirstOrDefault(p => p.ProductID == component.ComponentID));
            return component;
        }

        private static DOProductStockSerial WithStock(DOProductStockSerial serial, DOProductStock stock)
        {
            serial.ProductStockObject = Records.Copy(stock);
            return serial;
        }
    }
}
