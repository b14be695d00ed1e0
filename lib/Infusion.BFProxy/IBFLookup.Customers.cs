using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {

        List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted);
    }
}
