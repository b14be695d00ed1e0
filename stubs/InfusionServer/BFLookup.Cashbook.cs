// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
    }
}
