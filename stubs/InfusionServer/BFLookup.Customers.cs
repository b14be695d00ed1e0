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

        public List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted)
        {
            return _server.Store.Table<DOLookupExternal>().Where(l => l.Collection == collection && (includeDeleted || !l.IsDeleted))
                .Select(Records.Copy).ToList();
        }
    }
}
