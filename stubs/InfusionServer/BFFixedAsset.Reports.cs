// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        /// <summary>The fixed assets under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOFixedAsset> GetFixedAssetLabels(List<DOReportParameter> parameters)
        {
            var fixedAssets = _server.Store.Table<DOFixedAsset>().Where(a => ReportParameterFilter.Selects(a, parameters)).ToList();
            foreach (DOFixedAsset fixedAsset in fixedAssets.Where(a => a.LabelQuantity == null))
                fixedAsset.LabelQuantity = new DOLabelQuantity();
            return fixedAssets;
        }

        /// <summary>A fixed asset carries no key here: the ones handed back are the stored ones, so saving keeps them.</summary>
        public void SaveFixedAssetLabels(List<DOFixedAsset> fixedAssets)
        {
            var stored = _server.Store.Table<DOFixedAsset>();
            foreach (DOFixedAsset fixedAsset in fixedAssets.Where(a => !stored.Contains(a)))
                stored.Add(fixedAsset);
        }
    }
}
