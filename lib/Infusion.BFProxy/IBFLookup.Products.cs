using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>Adds an active value of the given description to the lookup.</summary>
        DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType);
    }
}
