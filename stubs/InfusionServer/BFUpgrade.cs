// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFUpgrade : IBFUpgrade
    {
        private readonly Server _server;

        public BFUpgrade(Server server)
        {
            _server = server;
        }
    }
}
