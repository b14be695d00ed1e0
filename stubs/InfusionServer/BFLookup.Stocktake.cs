// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public DOLookupExternal GetLookupExternal(LookupExternal collection, string code)
        {
            return Records.Copy(_server.Store.Table<DOLookupExternal>().FirstOrDefault(l => l.Collection == collection && !l.IsDeleted && l.Code == code));
        }
    }
}
