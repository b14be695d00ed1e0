using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        /// <summary>Saves the new entry and drops the cached copies of its list.</summary>
        public DOLookupExternal SaveLookupExternalNew(string description, LookupExternal collection)
        {
            DOLookupExternal saved = Channel.SaveLookupExternalNew(description, collection);
            ClientCache.Remove(LookupExternalsKey(collection));
            return saved;
        }

        /// <summary>The entries of the cached list that come under the parent entry.</summary>
        public List<DOLookupExternal> GetLookupExternalsCachedByParentID(LookupExternal collection, bool includeDeleted, int parentID)
        {
            return GetLookupExternalsCached(collection, includeDeleted).Where(l => l.ParentID == parentID).ToList();
        }
    }
}
