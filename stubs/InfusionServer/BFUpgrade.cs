// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFUpgrade : IBFUpgrade
    {
        private readonly Server _server;

        public BFUpgrade(Server server)
        {
            _server = server;
        }

        public void SetDatabaseVersion(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password, string version)
        {
            _server.Store.Table<DOApplicationSettingContext>().First().System_DatabaseVersion = version;
        }

        public void UpgradeDatabaseWithLogin(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password)
        {
            SetDatabaseVersion(environment, applicationType, databaseKey, username, password, _server.Version.ToString());
            ((IBFSecurity)_server.GetService(typeof(IBFSecurity))).Login(environment, applicationType, databaseKey, username, password);
        }
    }
}
