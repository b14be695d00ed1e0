// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        /// <summary>Copies of the fixed assets under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOFixedAsset> GetFixedAssetLabels(List<DOReportParameter> parameters)
        {
            var fixedAssets = _server.Store.Table<DOFixedAsset>().Where(a => ReportParameterFilter.Selects(a, parameters)).CopyAll();
            foreach (DOFixedAsset fixedAsset in fixedAssets)
                fixedAsset.LabelQuantity = Records.Copy(fixedAsset.LabelQuantity) ?? new DOLabelQuantity();
            return fixedAssets;
        }

        /// <summary>Keeps each fixed asset's label quantity.</summary>
        public void SaveFixedAssetLabels(List<DOFixedAsset> fixedAssets)
        {
            foreach (DOFixedAsset fixedAsset in fixedAssets)
                _server.Store.Table<DOFixedAsset>().First(a => a.AssetID == fixedAsset.AssetID).LabelQuantity = Records.Copy(fixedAsset.LabelQuantity);
        }
    }
}
