/*
 * Looks up one entry of a collection by its code directly through Channel, bypassing ClientCache.
 */
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public DOLookupExternal GetLookupExternal(LookupExternal collection, string code)
        {
            return Channel.GetLookupExternal(collection, code);
        }
    }
}
