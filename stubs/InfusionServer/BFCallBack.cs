// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFCallBack : IBFCallBack
    {
        private readonly Server _server;

        public BFCallBack(Server server)
        {
            _server = server;
        }
    }
}
