using System.Collections.Generic;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>The fixed assets the label report's parameters select, with their label quantities.</summary>
        List<DOFixedAsset> GetFixedAssetLabels(List<DOReportParameter> parameters);

        /// <summary>Saves the fixed assets' label quantities.</summary>
        void SaveFixedAssetLabels(List<DOFixedAsset> fixedAssets);
    }
}
