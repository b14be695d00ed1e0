using System.Collections.Generic;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
        /// <summary>The products the label report's parameters select, with their label quantities.</summary>
        List<DOProduct> GetProductLabels(List<DOReportParameter> parameters);

        /// <summary>Saves the products' label quantities.</summary>
        void SaveProductLabels(List<DOProduct> products);

        /// <summary>The product's stock at each location.</summary>
        List<DOProductBalance> GetProductBalances(DOProduct product);

        /// <param name="option">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOProductLocation> GetProductLocations(bool option);
    }
}
