// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public List<DOLookupExternal> GetLookupExternals(LookupExternal lookupType, bool includeInactive)
        {
            return _server.Store.Table<DOLookupExternal>()
                .Where(l => l.LookupType == lookupType && !l.IsDeleted && (includeInactive || l.IsActive)).Copies();
        }

        public DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType)
        {
            return SaveLookupExternal(new DOLookupExternal { Description = description, IsActive = true }, lookupType);
        }

        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal lookupType)
        {
            lookup = StoreCopies.Copy(lookup);
            lookup.LookupType = lookupType;
            return _server.Store.Table<DOLookupExternal>().Save(lookup, l => l.LookupID, (l, id) => l.LookupID = id);
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType)
        {
            return _server.Store.Table<DOLookupInternal>().Where(l => l.LookupType == lookupType).Copies();
        }

        public List<DOCountry> GetCountries()
        {
            return _server.Store.Table<DOCountry>().Copies();
        }
    }
}
