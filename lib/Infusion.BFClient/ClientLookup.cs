/*
 * Makes ClientLookup a ClientBase over IBFLookup that also implements IBFLookup itself, so it can
 * stand wherever the interface is expected. The constructor only hands the service provider to the
 * base. The methods relay to Channel, and the int overload casts its number to LookupInternal
 * first.
 */
using System;
using Infusion.BFProxy;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup : ClientBase<IBFLookup>, IBFLookup
    {
        public ClientLookup(IServiceProvider server) : base(server) { }

        public DOLookupExternal GetLookupExternalByCode(LookupExternal collection, string code, bool includeInactive, bool includeDeleted)
        {
            return Channel.GetLookupExternalByCode(collection, code, includeInactive, includeDeleted);
        }

        public DOLookupExternal GetLookupExternalByID(int lookupID, bool includeDeleted) { return Channel.GetLookupExternalByID(lookupID, includeDeleted); }

        /// <summary>The lookup of the collection given by its number.</summary>
        public List<DOLookupInternal> GetLookupInternals(int collection) { return GetLookupInternals((LookupInternal)collection); }
    }
}
