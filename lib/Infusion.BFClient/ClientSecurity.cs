/*
 * Makes ClientSecurity a ClientBase over IBFSecurity and adds the calls made around logging in:
 * application settings, the database list, login, database version, default country and licence
 * registration. Each forwards its arguments to the Channel member of the same name and returns its
 * result unchanged.
 */
using System;
using Infusion.BFProxy;
using Infusion.DataObjects.Transient;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientSecurity : ClientBase<IBFSecurity>, IBFSecurity
    {
        public ClientSecurity(IServiceProvider server) : base(server) { }

        public DOApplicationSettingContext GetApplicationSettingsContext()
        {
            return Channel.GetApplicationSettingsContext();
        }

        public List<DODatabase> GetDatabases()
        {
            return Channel.GetDatabases();
        }

        /// <summary>
        /// The user name and password are passed through as given, and the returned DOUserSession
        /// is the type that Logout takes.
        /// </summary>
        public DOUserSession Login(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password)
        {
            return Channel.Login(environment, applicationType, databaseKey, username, password);
        }

        public Version GetDatabaseVersion()
        {
            return Channel.GetDatabaseVersion();
        }

        public DOPreference GetApplicationSetting(string name)
        {
            return Channel.GetApplicationSetting(name);
        }

        public DOCountry GetDefaultCountry()
        {
            return Channel.GetDefaultCountry();
        }

        public DOLicence GetLicence()
        {
            return Channel.GetLicence();
        }

        public void RegisterProduct(string registrationCode)
        {
            Channel.RegisterProduct(registrationCode);
        }

        /// <summary>
        /// RegisterProduct2 sends a licence key along with the registration code, whereas
        /// RegisterProduct sends the code alone.
        /// </summary>
        public void RegisterProduct2(string registrationCode, string licenceKey)
        {
            Channel.RegisterProduct2(registrationCode, licenceKey);
        }

        public void RenewProduct()
        {
            Channel.RenewProduct();
        }
    }
}
