using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public DOFixedAsset CreateFixedAsset()
        {
            return Channel.CreateFixedAsset();
        }

        public DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode)
        {
            return Channel.DuplicateFixedAssetByAssetCode(assetCode, clearCode);
        }
    }
}
