using Infusion.CommonUtilities;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFUpgrade
    {
        void SetDatabaseVersion(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password, string version);

        /// <summary>Upgrades the company database to the server's version, checking the user's login first.</summary>
        void UpgradeDatabaseWithLogin(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password);
    }
}
