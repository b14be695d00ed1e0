using Infusion.CommonUtilities;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;
using System;
using System.Collections.Generic;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>The product with all it holds.</summary>
        DOProduct GetProductByProductIDFull(int productID);

        void SaveProduct(DOProduct product);

        /// <summary>True when no other product (than the one of the ID) has the code.</summary>
        bool IsProductCodeUnique(string productCode, int productID);

        /// <summary>The levels with the pricing methods that the sub group (when given), else the group (when given), else the product type sets at the same price levels.</summary>
        List<DOProductPricingLevel> GetProductPricingLevelDefaults(List<DOProductPricingLevel> pricingLevels, int productTypeID, int productGroupID, int productSubGroupID);

        /// <summary>The level with its tax-inclusive price and its margin and markup on the product's latest landed cost.</summary>
        DOProductPricingLevel RecalculatePricingLevel(DOProductPricingLevel pricingLevel);

        /// <summary>True when a saved, unposted sale holds the product.</summary>
        bool IsProductAllocated(int productID);

        DOProductPricingPromo CreateProductPricingPromo(int pricingLevelID);

        /// <summary>The promotions of the pricing level (the level is the entity's own; promotions are not deleted, they are removed).</summary>
        List<DOProductPricingPromo> GetProductPricingPromosByEntityID(int pricingLevelID, int entityID, ProductPricingLevelType entityType, bool includeDeleted);

        DOProductComponent CreateProductComponent(int parentID, int componentID);

        /// <summary>Keeps the component of the kitset (one per parent and component product).</summary>
        DOProductComponent SaveProductComponent(DOProductComponent productComponent);

        void DeleteProductComponent(DOProductComponent productComponent);

        /// <summary>The components of the kitset, with their products (components are removed, not deleted).</summary>
        List<IDOProductComponent> GetProductComponentsByProductID(bool includeDeleted, int productID);

        DOProductComponentCustom CreateProductComponentCustom(int parentID, int componentID);

        /// <summary>Keeps the component of the kitset as the transaction line builds it.</summary>
        void SaveProductComponentCustom(DOProductComponentCustom component);

        /// <summary>The components of the kitset as the transaction line builds it.</summary>
        List<IDOProductComponent> GetProductComponentsCustomByProductID(bool includeDeleted, int productID, int transactionLineID);

        void DeleteProductComponentCustomByParentProductID(int productID, int transactionLineID);

        /// <summary>Removes the line's component and, below it, the components of its make-up; returns the line's components that remain.</summary>
        List<DOProductComponentCustom> DeleteProductComponentCustomRecursive(int transactionLineID, int parentID, int componentID);

        /// <summary>The serial numbers in stock of the product at the location.</summary>
        List<DOProductStockSerial> GetProductStockSerialByLocationAndProductID(int productLocationID, int productID);
    }
}
