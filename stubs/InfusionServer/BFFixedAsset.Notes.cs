// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using Infusion.DataObjects.FixedAsset;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        /// <summary>The asset types (the stand-in deletes a type outright, so it keeps no deleted ones).</summary>
        public List<DOFixedAssetType> GetFixedAssetTypes(bool includeDeleted)
        {
            return Records.CopyAll(_server.Store.Table<DOFixedAssetType>());
        }
    }
}
