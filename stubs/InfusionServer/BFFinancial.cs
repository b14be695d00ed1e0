// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFFinancial : IBFFinancial
    {
        private readonly Server _server;

        public BFFinancial(Server server)
        {
            _server = server;
        }
    }
}
