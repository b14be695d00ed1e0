// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType)
        {
            return _server.Store.Table<DOLookupInternal>().Where(l => l.LookupType == lookupType).ToList();
        }

        public List<DOLookupExternal> GetLookupExternals(LookupExternal lookupType, bool includeInactive)
        {
            return _server.Store.Table<DOLookupExternal>().Where(l => l.LookupType == lookupType && (includeInactive || l.IsActive)).ToList();
        }
    }
}
