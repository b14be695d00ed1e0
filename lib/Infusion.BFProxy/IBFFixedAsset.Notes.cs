/*
 * Adds to IBFFixedAsset the list of fixed asset types, with deleted ones included when asked.
 */
using System.Collections.Generic;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        List<DOFixedAssetType> GetFixedAssetTypes(bool includeDeleted);
    }
}
