// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFProduct : IBFProduct
    {
        private readonly Server _server;

        public BFProduct(Server server)
        {
            _server = server;
        }
    }
}
