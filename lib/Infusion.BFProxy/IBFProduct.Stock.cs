using System;
using System.Collections.Generic;
using Infusion.DataObjects.Products;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {

        /// <summary>The saved stock transactions at the location (0: every location), the active ones, the deleted ones or both.</summary>
        /// <param name="includeLines">Asks for each transaction's lines (those not deleted).</param>
        List<DOProductTransaction> GetProductSavedTransactions(bool isActive, bool isDeleted, int productLocationID, bool includeLines);

        DOProductTransaction GetProductTransactionByID(int productTransactionID);

        void SaveProductTransaction(DOProductTransaction transaction);

        /// <summary>The product's stock movements between the dates at the location (0: every location).</summary>
        /// <param name="option">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOProductAudit> GetProductAuditsByProductIDTransactionDateLocation(int productID, DateTime dateFrom, DateTime dateTo, int productLocationID, bool option);
    }
}
