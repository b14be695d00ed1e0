using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>The list as GetLookupExternals gives it; the client keeps it once fetched.</summary>
        List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeInactive);
    }
}
