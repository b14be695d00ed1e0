using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>The company's lookups of the list.</summary>
        /// <param name="option">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOLookupExternal> GetLookupExternalsCached(LookupExternal lookupExternal, bool option);
    }
}
