using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold)
        {
            return Channel.SearchFixedAssets(viewDef, includeActive, includeInactive, includeSold);
        }

        public void DeleteFixedAsset(int assetID) { Channel.DeleteFixedAsset(assetID); }
        public void ReverseAssetSale(int assetID) { Channel.ReverseAssetSale(assetID); }
    }
}
