// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFProduct
    {
        /// <summary>Copies of the products under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOProduct> GetProductLabels(List<DOReportParameter> parameters)
        {
            var products = _server.Store.Table<DOProduct>().Where(p => ReportParameterFilter.Selects(p, parameters)).CopyAll();
            foreach (DOProduct product in products)
                product.LabelQuantity = Records.Copy(product.LabelQuantity) ?? new DOLabelQuantity();
            return products;
        }

        /// <summary>Keeps each product's label quantity (the number to add is the screen's, already added).</summary>
        public void SaveProductLabels(List<DOProduct> products)
        {
            foreach (DOProduct product in products)
                _server.Store.Table<DOProduct>().First(p => p.ProductID == product.ProductID).LabelQuantity = Records.Copy(product.LabelQuantity);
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
