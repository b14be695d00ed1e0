/*
 * Relays report-side product reads and the label save to Channel. Labels come from a list of
 * report parameters and go back as a list of products. Balances are read per product object, and
 * locations take a single option flag that this code passes through unread.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientProducts
    {
        public List<DOProduct> GetProductLabels(List<DOReportParameter> parameters)
        {
            return Channel.GetProductLabels(parameters);
        }

        public void SaveProductLabels(List<DOProduct> products)
        {
            Channel.SaveProductLabels(products);
        }

        public List<DOProductBalance> GetProductBalances(DOProduct product)
        {
            return Channel.GetProductBalances(product);
        }

        public List<DOProductLocation> GetProductLocations(bool option)
        {
            return Channel.GetProductLocations(option);
        }
    }
}
