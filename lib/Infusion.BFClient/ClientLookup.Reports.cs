using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        private readonly ClientCache<Tuple<LookupExternal, bool>, List<DOLookupExternal>> _lookupExternals =
            new ClientCache<Tuple<LookupExternal, bool>, List<DOLookupExternal>>();

        public List<DOLookupExternal> GetLookupExternalsCached(LookupExternal lookupExternal, bool option)
        {
            return _lookupExternals.Get(Tuple.Create(lookupExternal, option), () => Channel.GetLookupExternalsCached(lookupExternal, option));
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal lookupInternal)
        {
            return Channel.GetLookupInternals(lookupInternal);
        }
    }
}
