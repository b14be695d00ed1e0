// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        public DOFixedAsset CreateFixedAsset()
        {
            return new DOFixedAsset
            {
                AssetDepreciations = new List<DOAssetDepreciation>(),
                Notes = new ObservableCollection<DONoteValue>(),
                Thumbnails = new List<DOResource>(),
                Documents = new List<DOResource>(),
                CustomFields = new List<DOCustomFieldValue>()
            };
        }

        public DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode)
        {
            DOFixedAsset asset = Assets.FirstOrDefault(a => SameText(a.AssetCode, assetCode));
            if (asset == null)
                return null;
            DOFixedAsset copy = Copy(asset);
            copy.AssetID = 0;
            if (clearCode)
                copy.AssetCode = string.Empty;
            return copy;
        }
    }
}
