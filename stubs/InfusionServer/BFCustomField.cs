// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFCustomField : IBFCustomField
    {
        private readonly Server _server;

        public BFCustomField(Server server)
        {
            _server = server;
        }
    }
}
