/*
 * Fixed asset label data is read from report parameters and saved back as a list, each step one
 * unchanged call on the inherited Channel.
 */
using System.Collections.Generic;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public List<DOFixedAsset> GetFixedAssetLabels(List<DOReportParameter> parameters)
        {
            return Channel.GetFixedAssetLabels(parameters);
        }

        public void SaveFixedAssetLabels(List<DOFixedAsset> fixedAssets)
        {
            Channel.SaveFixedAssetLabels(fixedAssets);
        }
    }
}
