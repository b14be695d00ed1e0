// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.BFProxy;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity : IBFSecurity
    {
        private readonly Server _server;

        public BFSecurity(Server server)
        {
            _server = server;
        }

        public DOApplicationSettingContext GetApplicationSettingsContext()
        {
            return _server.Store.Table<DOApplicationSettingContext>().FirstOrDefault();
        }
    }
}
