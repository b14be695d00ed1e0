using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {

        /// <summary>The list as GetLookupExternals gives it; the client keeps it once fetched.</summary>
        List<DOLookupExternal> GetLookupExternalsCached(LookupExternal collection, bool includeInactive);

        /// <summary>The entry of the list with the code (the inactive or deleted ones only when asked), or null.</summary>
        DOLookupExternal GetLookupExternalByCode(LookupExternal collection, string code, bool includeInactive, bool includeDeleted);

        /// <summary>The entry of the ID (a deleted one only when asked), or null.</summary>
        DOLookupExternal GetLookupExternalByID(int lookupID, bool includeDeleted);
    }
}
