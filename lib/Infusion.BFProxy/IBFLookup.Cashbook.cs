using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>Adds a lookup with the description to the collection.</summary>
        DOLookupExternal SaveLookupExternalNew(string description, LookupExternal collection);
    }
}
