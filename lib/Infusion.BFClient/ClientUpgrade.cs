/*
 * Database-upgrade client. ClientUpgrade is a ClientBase over IBFUpgrade, and each of its two
 * upgrade calls takes the full set of login details rather than a session and forwards them to
 * Channel.
 */
using System;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientUpgrade : ClientBase<IBFUpgrade>, IBFUpgrade
    {
        public ClientUpgrade(IServiceProvider server) : base(server) { }

        /// <summary>
        /// version is passed on as a string, without being parsed.
        /// </summary>
        public void SetDatabaseVersion(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password, string version)
        {
            Channel.SetDatabaseVersion(environment, applicationType, databaseKey, username, password, version);
        }

        /// <summary>
        /// The parameters match those of ClientSecurity.Login, but no session is returned.
        /// </summary>
        public void UpgradeDatabaseWithLogin(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password)
        {
            Channel.UpgradeDatabaseWithLogin(environment, applicationType, databaseKey, username, password);
        }

        /// <summary>Forgets what the client keeps behind its *Cached calls.</summary>
        public void ClearCache()
        {
            ClientCache.Clear();
        }
    }
}
