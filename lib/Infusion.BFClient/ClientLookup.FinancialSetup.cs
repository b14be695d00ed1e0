using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        private readonly Dictionary<LookupInternal, List<DOLookupInternal>> _lookupInternalsCache = new Dictionary<LookupInternal, List<DOLookupInternal>>();

        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType)
        {
            return Channel.GetLookupInternals(lookupType);
        }

        /// <summary>The lookup's choices, fetched from the server once and kept.</summary>
        public List<DOLookupInternal> GetLookupInternalsCached(LookupInternal lookupType)
        {
            List<DOLookupInternal> lookups;
            if (!_lookupInternalsCache.TryGetValue(lookupType, out lookups))
                _lookupInternalsCache[lookupType] = lookups = GetLookupInternals(lookupType);
            return lookups;
        }
    }
}
