using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        /// <summary>Saves a new entry of the list and drops the cached copies of the list.</summary>
        public DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType)
        {
            ClientCache.Remove(LookupExternalsKey(lookupType));
            return Channel.SaveLookupExternalNew(description, lookupType);
        }
    }
}
