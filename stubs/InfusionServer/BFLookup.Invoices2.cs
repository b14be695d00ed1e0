// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeInactive)
        {
            return GetLookupExternals(collection, includeInactive);
        }
    }
}
