using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {

        /// <summary>The entries of the cached list that come under the parent entry.</summary>
        public List<DOLookupExternal> GetLookupExternalsCachedByParentID(LookupExternal collection, bool includeDeleted, int parentID)
        {
            return GetLookupExternalsCached(collection, includeDeleted).Where(l => l.ParentID == parentID).ToList();
        }
    }
}
