/*
 * Client-side ClientProducts calls for product serials, stocktakes and component checks. Each
 * method passes its arguments unchanged to the member of the same name on Channel and returns what
 * that call returns, with no checks or caching of its own.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        /// <summary>
        /// totalRowCount is an out parameter passed straight through, so its value is whatever the
        /// Channel call sets; pageIndex and pageSize are not checked here.
        /// </summary>
        public List<DOProductStockSerialResult> SearchProductSerialsPaged(bool searchSerialNumber, bool searchProductCode, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            return Channel.SearchProductSerialsPaged(searchSerialNumber, searchProductCode, filterText, pageIndex, pageSize, out totalRowCount);
        }

        public List<DOProductSerialHistory> GetProductSerialHistoryList(int productStockSerialID, DateTime fromDate, DateTime toDate)
        {
            return Channel.GetProductSerialHistoryList(productStockSerialID, fromDate, toDate);
        }

        public DOProductStockSerial CreateProductStockSerial(int productStockID)
        {
            return Channel.CreateProductStockSerial(productStockID);
        }

        public DOProductStocktakeSerial CreateProductStocktakeSerial(int productID, int productStocktakeBatchID)
        {
            return Channel.CreateProductStocktakeSerial(productID, productStocktakeBatchID);
        }

        public DOProductStocktake CreateProductStocktakeLocation()
        {
            return Channel.CreateProductStocktakeLocation();
        }

        /// <summary>
        /// suppressExceptions goes to the Channel call as given; this method adds no exception
        /// handling of its own.
        /// </summary>
        public bool ValidateProductComponent(IDOProductComponent component, bool suppressExceptions)
        {
            return Channel.ValidateProductComponent(component, suppressExceptions);
        }
    }
}
