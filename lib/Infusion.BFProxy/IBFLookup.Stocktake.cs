using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>The live entry of the list with the code, if any.</summary>
        DOLookupExternal GetLookupExternal(LookupExternal collection, string code);
    }
}
