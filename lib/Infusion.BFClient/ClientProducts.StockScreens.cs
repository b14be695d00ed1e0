using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Products;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public DOProductTransaction CreateProductTransaction(ProductTransactionType transactionType)
        {
            return Channel.CreateProductTransaction(transactionType);
        }

        public DOProductTransactionLine CreateProductTransactionLine(int productTransactionID, int productIDReference = 0)
        {
            return Channel.CreateProductTransactionLine(productTransactionID, productIDReference);
        }

        public List<DOProductTransactionLine> GetProductTransactionLinesByTransactionID(int productTransactionID)
        {
            return Channel.GetProductTransactionLinesByTransactionID(productTransactionID);
        }

        public DOProductTransaction SaveProductTransactionAndLinesAtomic(DOProductTransaction transaction)
        {
            return Channel.SaveProductTransactionAndLinesAtomic(transaction);
        }

        public void SaveProductTransactionLine(DOProductTransactionLine line)
        {
            Channel.SaveProductTransactionLine(line);
        }

        public void PostReceiveProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostReceiveProductAtomic(transaction);
        }

        public void PostTransferProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostTransferProductAtomic(transaction);
        }

        public void PostWriteOffProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostWriteOffProductAtomic(transaction);
        }

        public void PostManualSaleProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostManualSaleProductAtomic(transaction);
        }

        public void PostOrderProductAtomic(DOProductTransaction transaction)
        {
            Channel.PostOrderProductAtomic(transaction);
        }

        public List<DOProduct> GetProductsByBarcode(string barcode)
        {
            return Channel.GetProductsByBarcode(barcode);
        }

        public List<DOProductPricingLevel> GetProductPricingLevelsByProductID(int productID)
        {
            return Channel.GetProductPricingLevelsByProductID(productID);
        }

        public List<DOProductStock> GetProductStockByLocationID(int productID, bool includeEmpty)
        {
            return Channel.GetProductStockByLocationID(productID, includeEmpty);
        }
    }
}
