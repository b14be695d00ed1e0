// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFFixedAsset : IBFFixedAsset
    {
        private readonly Server _server;

        public BFFixedAsset(Server server)
        {
            _server = server;
        }
    }
}
