/*
 * Relays the product screen's calls to Channel one for one, covering full product reads and saves,
 * code uniqueness, pricing level defaults and recalculation, promotions, components and serial
 * stock. Nothing is cached or changed on the way, so each method returns exactly what Channel
 * returns. Custom components are addressed by both a product ID and a transaction line ID, whereas
 * standard components need only the product ID.
 */
using Infusion.CommonUtilities;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using System;
using System.Collections.Generic;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProduct GetProductByProductIDFull(int productID)
        {
            return Channel.GetProductByProductIDFull(productID);
        }

        public void SaveProduct(DOProduct product)
        {
            Channel.SaveProduct(product);
        }

        public bool IsProductCodeUnique(string productCode, int productID)
        {
            return Channel.IsProductCodeUnique(productCode, productID);
        }

        /// <summary>
        /// The caller's pricingLevels list goes to Channel together with the type, group and
        /// sub-group IDs. The defaults come back as a separate list, which the caller takes from
        /// the return value.
        /// </summary>
        public List<DOProductPricingLevel> GetProductPricingLevelDefaults(List<DOProductPricingLevel> pricingLevels, int productTypeID, int productGroupID, int productSubGroupID)
        {
            return Channel.GetProductPricingLevelDefaults(pricingLevels, productTypeID, productGroupID, productSubGroupID);
        }

        /// <summary>
        /// This method writes nothing to its argument; the recalculated level is the returned
        /// object.
        /// </summary>
        public DOProductPricingLevel RecalculatePricingLevel(DOProductPricingLevel pricingLevel)
        {
            return Channel.RecalculatePricingLevel(pricingLevel);
        }

        public bool IsProductAllocated(int productID)
        {
            return Channel.IsProductAllocated(productID);
        }

        public DOProductPricingPromo CreateProductPricingPromo(int pricingLevelID)
        {
            return Channel.CreateProductPricingPromo(pricingLevelID);
        }

        public List<DOProductPricingPromo> GetProductPricingPromosByEntityID(int pricingLevelID, int entityID, ProductPricingLevelType entityType, bool includeDeleted)
        {
            return Channel.GetProductPricingPromosByEntityID(pricingLevelID, entityID, entityType, includeDeleted);
        }

        public DOProductComponent CreateProductComponent(int parentID, int componentID)
        {
            return Channel.CreateProductComponent(parentID, componentID);
        }

        public DOProductComponent SaveProductComponent(DOProductComponent productComponent)
        {
            return Channel.SaveProductComponent(productComponent);
        }

        public void DeleteProductComponent(DOProductComponent productComponent)
        {
            Channel.DeleteProductComponent(productComponent);
        }

        /// <summary>
        /// includeDeleted comes first here and in GetProductComponentsCustomByProductID, but last
        /// in GetProductPricingPromosByEntityID. Positional callers must keep each order.
        /// </summary>
        public List<IDOProductComponent> GetProductComponentsByProductID(bool includeDeleted, int productID)
        {
            return Channel.GetProductComponentsByProductID(includeDeleted, productID);
        }

        public DOProductComponentCustom CreateProductComponentCustom(int parentID, int componentID)
        {
            return Channel.CreateProductComponentCustom(parentID, componentID);
        }

        /// <summary>
        /// Unlike SaveProductComponent, this returns nothing, so the caller keeps only the object
        /// it passed.
        /// </summary>
        public void SaveProductComponentCustom(DOProductComponentCustom component)
        {
            Channel.SaveProductComponentCustom(component);
        }

        public List<IDOProductComponent> GetProductComponentsCustomByProductID(bool includeDeleted, int productID, int transactionLineID)
        {
            return Channel.GetProductComponentsCustomByProductID(includeDeleted, productID, transactionLineID);
        }

        /// <summary>
        /// There are two ways to remove custom components. This one takes the parent product and
        /// the transaction line. DeleteProductComponentCustomRecursive also takes a component ID
        /// and returns a list from Channel.
        /// </summary>
        public void DeleteProductComponentCustomByParentProductID(int productID, int transactionLineID)
        {
            Channel.DeleteProductComponentCustomByParentProductID(productID, transactionLineID);
        }

        public List<DOProductComponentCustom> DeleteProductComponentCustomRecursive(int transactionLineID, int parentID, int componentID)
        {
            return Channel.DeleteProductComponentCustomRecursive(transactionLineID, parentID, componentID);
        }

        public List<DOProductStockSerial> GetProductStockSerialByLocationAndProductID(int productLocationID, int productID)
        {
            return Channel.GetProductStockSerialByLocationAndProductID(productLocationID, productID);
        }
    }
}
