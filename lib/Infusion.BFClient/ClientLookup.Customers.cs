using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted)
        {
            return Channel.GetLookupExternals(collection, includeDeleted);
        }

        /// <summary>The list as the server last gave it to this client; saving an entry of the list drops it.</summary>
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeDeleted = false)
        {
            return ClientCache.Get(LookupExternalsKey(collection) + includeDeleted, () => GetLookupExternals(collection, includeDeleted));
        }

        private static string LookupExternalsKey(LookupExternal collection)
        {
            return "LookupExternals." + collection + ".";
        }
    }
}
