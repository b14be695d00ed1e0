using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        DOApplicationSettingContext GetApplicationSettingsContext();

        /// <summary>The company databases this server offers.</summary>
        List<DODatabase> GetDatabases();

        /// <summary>Opens a session for the user on the company database; SecurityException when refused.</summary>
        DOUserSession Login(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password);

        Version GetDatabaseVersion();

        DOPreference GetApplicationSetting(string name);

        // The licence calls: each refuses (LicenceNotFoundException) while no licence has been bought.
        DOCountry GetDefaultCountry();

        DOLicence GetLicence();

        void RegisterProduct(string registrationCode);

        void RegisterProduct2(string registrationCode, string licenceKey);

        void RenewProduct();
    }
}
