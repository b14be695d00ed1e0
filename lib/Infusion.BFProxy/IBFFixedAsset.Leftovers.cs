using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>The fixed assets as the search grid lists them, the sold ones too when asked.</summary>
        List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold);
        void DeleteFixedAsset(int assetID);
        /// <summary>Undoes the asset's sale: it is held again.</summary>
        void ReverseAssetSale(int assetID);
    }
}
