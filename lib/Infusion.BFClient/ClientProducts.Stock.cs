/*
 * Relays saved transaction reads, single transaction reads and saves, and product audit queries to
 * Channel unchanged.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {

        public List<DOProductTransaction> GetProductSavedTransactions(bool isActive, bool isDeleted, int productLocationID, bool includeLines)
        {
            return Channel.GetProductSavedTransactions(isActive, isDeleted, productLocationID, includeLines);
        }

        public DOProductTransaction GetProductTransactionByID(int productTransactionID)
        {
            return Channel.GetProductTransactionByID(productTransactionID);
        }

        /// <summary>
        /// Returns nothing; SaveProductTransactionAndLinesAtomic in this class is the save that
        /// hands a transaction back.
        /// </summary>
        public void SaveProductTransaction(DOProductTransaction transaction)
        {
            Channel.SaveProductTransaction(transaction);
        }

        /// <summary>
        /// The date range, location and option flag are forwarded in this order. Channel settles
        /// whether dateTo is inclusive.
        /// </summary>
        public List<DOProductAudit> GetProductAuditsByProductIDTransactionDateLocation(int productID, DateTime dateFrom, DateTime dateTo, int productLocationID, bool option)
        {
            return Channel.GetProductAuditsByProductIDTransactionDateLocation(productID, dateFrom, dateTo, productLocationID, option);
        }
    }
}
