// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity
    {
    }
}
