using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>A new fixed asset, not saved yet.</summary>
        DOFixedAsset CreateFixedAsset();

        /// <summary>A copy of the asset to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode);
    }
}
