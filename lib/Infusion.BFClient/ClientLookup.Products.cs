using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        private readonly Dictionary<Tuple<LookupExternal, bool>, List<DOLookupExternal>> _externals = new Dictionary<Tuple<LookupExternal, bool>, List<DOLookupExternal>>();
        private readonly Dictionary<LookupInternal, List<DOLookupInternal>> _internals = new Dictionary<LookupInternal, List<DOLookupInternal>>();

        public List<DOLookupExternal> GetLookupExternals(LookupExternal lookupType, bool includeInactive)
        {
            return Channel.GetLookupExternals(lookupType, includeInactive);
        }

        /// <summary>The lookup's values as first fetched; a save through this client fetches them anew.</summary>
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal lookupType, bool includeInactive = false)
        {
            var key = Tuple.Create(lookupType, includeInactive);
            List<DOLookupExternal> values;
            if (!_externals.TryGetValue(key, out values))
                _externals[key] = values = GetLookupExternals(lookupType, includeInactive);
            return values;
        }

        public DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType)
        {
            Forget(lookupType);
            return Channel.SaveLookupExternalNew(description, lookupType);
        }

        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal lookupType)
        {
            Forget(lookupType);
            return Channel.SaveLookupExternal(lookup, lookupType);
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType)
        {
            return Channel.GetLookupInternals(lookupType);
        }

        public List<DOLookupInternal> GetLookupInternalsCached(LookupInternal lookupType)
        {
            List<DOLookupInternal> values;
            if (!_internals.TryGetValue(lookupType, out values))
                _internals[lookupType] = values = GetLookupInternals(lookupType);
            return values;
        }

        public List<DOCountry> GetCountries()
        {
            return Channel.GetCountries();
        }

        private void Forget(LookupExternal lookupType)
        {
            _externals.Remove(Tuple.Create(lookupType, false));
            _externals.Remove(Tuple.Create(lookupType, true));
        }
    }
}
