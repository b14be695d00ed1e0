// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
namespace InfusionServer
{
    public partial class BFAudit
    {
    }
}
