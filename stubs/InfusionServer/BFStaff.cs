// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFStaff : IBFStaff
    {
        private readonly Server _server;

        public BFStaff(Server server)
        {
            _server = server;
        }
    }
}
