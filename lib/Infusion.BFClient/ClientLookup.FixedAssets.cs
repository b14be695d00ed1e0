using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        private readonly Dictionary<LookupInternal, List<DOLookupInternal>> _lookupInternals = new Dictionary<LookupInternal, List<DOLookupInternal>>();
        private readonly Dictionary<Tuple<LookupExternal, bool>, List<DOLookupExternal>> _lookupExternals = new Dictionary<Tuple<LookupExternal, bool>, List<DOLookupExternal>>();

        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType)
        {
            return Channel.GetLookupInternals(lookupType);
        }

        public List<DOLookupExternal> GetLookupExternals(LookupExternal lookupType, bool includeInactive)
        {
            return Channel.GetLookupExternals(lookupType, includeInactive);
        }

        /// <summary>The list as the server first gave it to this client.</summary>
        public List<DOLookupInternal> GetLookupInternalsCached(LookupInternal lookupType)
        {
            List<DOLookupInternal> lookups;
            if (!_lookupInternals.TryGetValue(lookupType, out lookups))
                _lookupInternals[lookupType] = lookups = GetLookupInternals(lookupType);
            return new List<DOLookupInternal>(lookups);
        }

        /// <summary>The list as the server first gave it to this client.</summary>
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal lookupType, bool includeInactive)
        {
            var key = Tuple.Create(lookupType, includeInactive);
            List<DOLookupExternal> lookups;
            if (!_lookupExternals.TryGetValue(key, out lookups))
                _lookupExternals[key] = lookups = GetLookupExternals(lookupType, includeInactive);
            return new List<DOLookupExternal>(lookups);
        }
    }
}
