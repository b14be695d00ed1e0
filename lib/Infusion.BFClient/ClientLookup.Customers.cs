using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeInactive)
        {
            return Channel.GetLookupExternals(collection, includeInactive);
        }

        /// <summary>The list as the server last gave it to this client; saving an entry of the list drops it.</summary>
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeInactive = false)
        {
            return ClientCache.Get(LookupExternalsKey(collection) + includeInactive, () => GetLookupExternals(collection, includeInactive));
        }

        private static string LookupExternalsKey(LookupExternal collection)
        {
            return "LookupExternals." + collection + ".";
        }
    }
}
