// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFLookup : IBFLookup
    {
        private readonly Server _server;

        public BFLookup(Server server)
        {
            _server = server;
        }
    }
}
