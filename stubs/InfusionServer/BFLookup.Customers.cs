// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public DOLookupExternal CreateLookupExternal(LookupExternal collection)
        {
            return new DOLookupExternal { Collection = collection };
        }

        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection)
        {
            var lookups = _server.Store.Table<DOLookupExternal>();
            var saved = DataCopy.Of(lookup);
            saved.Collection = collection;
            if (saved.LookupID == 0)
                saved.LookupID = lookups.Select(l => l.LookupID).DefaultIfEmpty().Max() + 1;
            lookups.RemoveAll(l => l.LookupID == saved.LookupID);
            lookups.Add(saved);
            return DataCopy.Of(saved);
        }

        public bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID)
        {
            return !_server.Store.Table<DOLookupExternal>().Any(l => l.Collection == collection && !l.IsDeleted
                && l.LookupID != lookupID && string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup)
        {
            if (lookup == null)
                throw new ValidationException("Please select the entry to delete.");
        }

        public List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted)
        {
            return _server.Store.Table<DOLookupExternal>().Where(l => l.Collection == collection && (includeDeleted || !l.IsDeleted))
                .Select(DataCopy.Of).ToList();
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal collection)
        {
            return _server.Store.Table<DOLookupInternal>().Where(l => l.Collection == (int)collection).Select(DataCopy.Of).ToList();
        }
    }
}
