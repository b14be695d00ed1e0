// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects.FixedAsset;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        public void UpdateFixedAssetBookValueAll()
        {
            foreach (DOFixedAsset asset in Assets)
                foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations)
                    assetDep.CurrentBookValue = asset.PurchaseValue - assetDep.AccumulatedDepreciation - assetDep.CurrentYearDepreciation;
        }

        public void UpdateFixedAssetAccumulatedDepn()
        {
            foreach (DOFixedAsset asset in Assets)
                foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations)
                    assetDep.AccumulatedDepreciation = asset.PurchaseValue - assetDep.CurrentBookValue - assetDep.CurrentYearDepreciation;
        }
    }
}
