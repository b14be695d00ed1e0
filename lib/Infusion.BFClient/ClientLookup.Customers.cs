using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        private readonly Dictionary<string, List<DOLookupExternal>> _lookupExternalsCache = new Dictionary<string, List<DOLookupExternal>>();
        private readonly Dictionary<LookupInternal, List<DOLookupInternal>> _lookupInternalsCache = new Dictionary<LookupInternal, List<DOLookupInternal>>();

        public DOLookupExternal CreateLookupExternal(LookupExternal collection)
        {
            return Channel.CreateLookupExternal(collection);
        }

        /// <summary>Saves the entry and drops the cached copies of its list.</summary>
        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection)
        {
            DOLookupExternal saved = Channel.SaveLookupExternal(lookup, collection);
            _lookupExternalsCache.Remove(collection + "|" + false);
            _lookupExternalsCache.Remove(collection + "|" + true);
            return saved;
        }

        public bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID)
        {
            return Channel.IsLookupExternalCodeUnique(collection, code, lookupID);
        }

        public void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup)
        {
            Channel.CanDeleteLookupExternal(collection, lookup);
        }

        public List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted)
        {
            return Channel.GetLookupExternals(collection, includeDeleted);
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal collection)
        {
            return Channel.GetLookupInternals(collection);
        }

        /// <summary>The list as the server last gave it to this client.</summary>
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeDeleted = false)
        {
            string key = collection + "|" + includeDeleted;
            List<DOLookupExternal> lookups;
            if (!_lookupExternalsCache.TryGetValue(key, out lookups))
                _lookupExternalsCache[key] = lookups = GetLookupExternals(collection, includeDeleted);
            return lookups;
        }

        /// <summary>The system list as the server last gave it to this client.</summary>
        public List<DOLookupInternal> GetLookupInternalsCached(LookupInternal collection)
        {
            List<DOLookupInternal> lookups;
            if (!_lookupInternalsCache.TryGetValue(collection, out lookups))
                _lookupInternalsCache[collection] = lookups = GetLookupInternals(collection);
            return lookups;
        }
    }
}
