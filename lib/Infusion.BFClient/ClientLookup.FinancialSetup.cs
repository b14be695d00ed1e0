using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        /// <summary>The lookup's choices, fetched from the server once and kept until ClearCache.</summary>
        public List<DOLookupInternal> GetLookupInternalsCached(LookupInternal lookupType)
        {
            return ClientCache.Get("LookupInternals." + lookupType, () => GetLookupInternals(lookupType));
        }
    }
}
