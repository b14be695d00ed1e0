// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType)
        {
            return SaveLookupExternal(new DOLookupExternal { Description = description, IsActive = true }, lookupType);
        }
    }
}
