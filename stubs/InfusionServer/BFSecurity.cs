// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.BFProxy;
using Infusion.BusinessUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity : IBFSecurity
    {
        private const string NoLicence = "No licence has been bought for this company.";
        private readonly Server _server;

        public BFSecurity(Server server)
        {
            _server = server;
        }

        /// <summary>The company's settings as the client receives them over the wire: a copy that knows what it was sent.</summary>
        public DOApplicationSettingContext GetApplicationSettingsContext()
        {
            return GlobalFunctions.DeepClone(_server.Store.Table<DOApplicationSettingContext>().First());
        }

        public List<DODatabase> GetDatabases()
        {
            return _server.Store.Table<DODatabase>()
                .Select(d => new DODatabase(d.DatabaseName, d.DatabaseKey, d.PhysicalDatabaseName) { ServiceVersion = _server.Version.ToString() })
                .ToList();
        }

        public DOUserSession Login(DOEnvironment environment, ApplicationType applicationType, int databaseKey, string username, string password)
        {
            DODatabase database = _server.Store.Table<DODatabase>().FirstOrDefault(d => d.DatabaseKey == databaseKey);
            if (database == null)
                throw new SecurityException("The company database could not be found.");
            DOUser user = _server.Store.Table<DOUser>().FirstOrDefault(u =>
                string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase) && u.Password == password);
            if (user == null)
                throw new SecurityException("The user name or password is incorrect.");
            if (GetDatabaseVersion() < _server.Version)
                throw new DatabaseUpgradeException("The company database is older than the Infusion Server.");
            _server.CurrentSession = new DOUserSession
            {
                SessionID = Guid.NewGuid(),
                User = new DOUser { UserID = user.UserID, Username = user.Username },
                UserFullName = user.Username,
                StaffMember = new DOStaffMember(),
                CurrentDatabase = database,
                UserPreferenceContext = PreferencesOf(user.UserID)
            };
            SetRoles(_server.CurrentSession);
            return _server.CurrentSession;
        }

        public Version GetDatabaseVersion()
        {
            return new Version(GetApplicationSettingsContext().System_DatabaseVersion);
        }

        /// <summary>The setting kept under the name, else the company setting of that name (System.MultiCurrencyActive is System_MultiCurrencyActive).</summary>
        public DOPreference GetApplicationSetting(string name)
        {
            DOPreference preference = _server.Store.Table<DOPreference>().FirstOrDefault(p => p.Name == name);
            var setting = typeof(DOApplicationSettingContext).GetProperty(name.Replace('.', '_'));
            if (preference == null && setting != null)
                preference = new DOPreference { Name = name, Value = Convert.ToString(setting.GetValue(GetApplicationSettingsContext(), null)) };
            return preference;
        }

        public DOCountry GetDefaultCountry()
        {
            throw new LicenceNotFoundException(NoLicence);
        }

        public DOLicence GetLicence()
        {
            throw new LicenceNotFoundException(NoLicence);
        }

        public void RegisterProduct(string registrationCode)
        {
            throw new LicenceNotFoundException(NoLicence);
        }

        public void RegisterProduct2(string registrationCode, string licenceKey)
        {
            throw new LicenceNotFoundException(NoLicence);
        }

        public void RenewProduct()
        {
            throw new LicenceNotFoundException(NoLicence);
        }
    }
}
