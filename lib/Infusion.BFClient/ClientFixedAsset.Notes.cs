/*
 * Fixed asset types, with or without deleted ones, fetched by a single call on the inherited
 * Channel.
 */
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public List<DOFixedAssetType> GetFixedAssetTypes(bool includeDeleted)
        {
            return Channel.GetFixedAssetTypes(includeDeleted);
        }
    }
}
