using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal lookupExternal, bool option)
        {
            return ClientCache.Get("LookupExternals." + lookupExternal + "." + option, () => Channel.GetLookupExternalsCached(lookupExternal, option));
        }
    }
}
