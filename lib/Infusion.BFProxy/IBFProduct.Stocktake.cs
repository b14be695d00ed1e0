using System;
using System.Collections.Generic;
using Infusion.DataObjects.Interfaces;
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>A page of the serial numbers whose serial number or product code (as asked) holds the text; all of them when it is empty.</summary>
        List<DOProductStockSerialResult> SearchProductSerialsPaged(bool searchSerialNumber, bool searchProductCode, string filterText, int pageIndex, int pageSize, out long totalRowCount);

        /// <summary>The events of the serial number between the dates.</summary>
        List<DOProductSerialHistory> GetProductSerialHistoryList(int productStockSerialID, DateTime fromDate, DateTime toDate);

        DOProductStockSerial CreateProductStockSerial(int productStockID);

        DOProductStocktakeSerial CreateProductStocktakeSerial(int productID, int productStocktakeBatchID);

        DOProductStocktake CreateProductStocktakeLocation();

        /// <summary>False (or, unless suppressed, a ValidationException) when the component is not a product.</summary>
        bool ValidateProductComponent(IDOProductComponent component, bool suppressExceptions);
    }
}
