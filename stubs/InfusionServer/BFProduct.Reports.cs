// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFProduct
    {
        /// <summary>The products under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOProduct> GetProductLabels(List<DOReportParameter> parameters)
        {
            var products = _server.Store.Table<DOProduct>().Where(p => ReportParameterFilter.Selects(p, parameters)).ToList();
            foreach (DOProduct product in products.Where(p => p.LabelQuantity == null))
                product.LabelQuantity = new DOLabelQuantity();
            return products;
        }

        public void SaveProductLabels(List<DOProduct> products)
        {
            var stored = _server.Store.Table<DOProduct>();
            foreach (DOProduct product in products)
            {
                stored.RemoveAll(p => p.ProductID == product.ProductID);
                stored.Add(product);
            }
        }

        public List<DOProductBalance> GetProductBalances(DOProduct product)
        {
            return _server.Store.Table<DOProductBalance>().Where(b => b.ProductID == product.ProductID).CopyAll();
        }

        public List<DOProductLocation> GetProductLocations(bool option)
        {
            return _server.Store.Table<DOProductLocation>().CopyAll();
        }
    }
}
