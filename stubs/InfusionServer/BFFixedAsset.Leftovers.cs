// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        public List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold)
        {
            return (from a in Assets
                    where includeSold || a.SoldDate <= GlobalConstants.MinimumDate
                    let location = Locations.FirstOrDefault(l => l.FixedAssetLocationID == a.AssetLocationID)
                    orderby a.AssetCode
                    select new DOFixedAssetResult
                    {
                        AssetID = a.AssetID, AssetCode = a.AssetCode, SoldDate = a.SoldDate,
                        AssetLocation = location == null ? string.Empty : location.Description
                    }).ToList();
        }

        public void DeleteFixedAsset(int assetID)
        {
            Assets.Remove(Asset(assetID));
        }

        public void ReverseAssetSale(int assetID)
        {
            Asset(assetID).SoldDate = GlobalConstants.MinimumDate;
        }
    }
}
