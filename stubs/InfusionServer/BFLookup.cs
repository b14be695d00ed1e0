// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using System;
using System.Linq;

namespace InfusionServer
{
    public partial class BFLookup : IBFLookup
    {
        private readonly Server _server;

        public BFLookup(Server server)
        {
            _server = server;
        }

        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeInactive)
        {
            return GetLookupExternals(collection, includeInactive);
        }

        public DOLookupExternal GetLookupExternalByCode(LookupExternal collection, string code, bool includeInactive, bool includeDeleted)
        {
            return Records.Copy(_server.Store.Table<DOLookupExternal>().FirstOrDefault(l => l.Collection == collection
                && string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase) && (includeInactive || l.IsActive) && (includeDeleted || !l.IsDeleted)));
        }

        public DOLookupExternal GetLookupExternalByID(int lookupID, bool includeDeleted)
        {
            return Records.Copy(_server.Store.Table<DOLookupExternal>().FirstOrDefault(l => l.LookupID == lookupID && (includeDeleted || !l.IsDeleted)));
        }
    }
}
