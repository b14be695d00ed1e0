/*
 * Builds one client per server area from a single IServiceProvider and reads the client's server
 * definitions from configuration. The constructor creates all thirteen area clients against that
 * same provider and keeps them in properties that are read-only from outside. GetDatabases walks
 * the configured definitions in index order and keeps those whose Server passes
 * CheckHostAvailabilityAll. For each kept definition, it asks the one ClientSecurity for databases
 * and stamps each with the definition's name and index.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using Infusion.CommonUtilities.ConfigSections;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    /// <summary>The client of each area of the Infusion server.</summary>
    public partial interface IClientHelper
    {
        ClientAudit ClientAudit { get; }
        ClientCustomers ClientCustomers { get; }
        ClientProducts ClientProducts { get; }
        ClientFinancial ClientFinancial { get; }
        ClientFixedAsset ClientFixedAsset { get; }
        ClientLookup ClientLookup { get; }
        ClientCommon ClientCommon { get; }
        ClientSecurity ClientSecurity { get; }
        ClientAdmin ClientAdmin { get; }
        ClientStaff ClientStaff { get; }
        ClientCustomField ClientCustomField { get; }
        ClientUpgrade ClientUpgrade { get; }
        ClientCallBack ClientCallBack { get; }

        /// <summary>The key (position) of the server definition the user logged in through.</summary>
        int ServiceKey { get; set; }

        /// <summary>The server definitions kept in the client's settings.</summary>
        ConfigServices GetConfigServices();

        ConfigService GetConfigService(int serviceKey);

        /// <summary>The company databases of every server definition that answers.</summary>
        List<DODatabase> GetDatabases();

        void RefreshClientConfig();

        /// <summary>Whether the named host answers on any protocol.</summary>
        bool CheckHostAvailabilityAll(string server);
    }

    /// <summary>What the client keeps for the logged-in user.</summary>
    public interface ISessionObjects
    {
        IClientHelper CurrentClientHelper { get; }
        DOUserSession CurrentUserSession { get; set; }
        DOApplicationSettingContext CurrentApplicationSettingContext { get; set; }
        int ServiceKey { get; set; }
        Guid AuthToken { get; set; }
    }

    /// <summary>
    /// The client of the Infusion server on this machine, which the program's start hands in; a server definition
    /// naming another host is not reachable from here.
    /// </summary>
    public partial class ClientHelper : IClientHelper
    {
        /// <summary>Joins a client of each area to the server that provides the contracts.</summary>
        public ClientHelper(IServiceProvider server)
        {
            // All thirteen area clients get the same server object, and none is replaced later
            // because their setters are private and only this constructor assigns them.
            ClientAudit = new ClientAudit(server);
            ClientCustomers = new ClientCustomers(server);
            ClientProducts = new ClientProducts(server);
            ClientFinancial = new ClientFinancial(server);
            ClientFixedAsset = new ClientFixedAsset(server);
            ClientLookup = new ClientLookup(server);
            ClientCommon = new ClientCommon(server);
            ClientSecurity = new ClientSecurity(server);
            ClientAdmin = new ClientAdmin(server);
            ClientStaff = new ClientStaff(server);
            ClientCustomField = new ClientCustomField(server);
            ClientUpgrade = new ClientUpgrade(server);
            ClientCallBack = new ClientCallBack(server);
        }

        public ClientAudit ClientAudit { get; private set; }
        public ClientCustomers ClientCustomers { get; private set; }
        public ClientProducts ClientProducts { get; private set; }
        public ClientFinancial ClientFinancial { get; private set; }
        public ClientFixedAsset ClientFixedAsset { get; private set; }
        public ClientLookup ClientLookup { get; private set; }
        public ClientCommon ClientCommon { get; private set; }
        public ClientSecurity ClientSecurity { get; private set; }
        public ClientAdmin ClientAdmin { get; private set; }
        public ClientStaff ClientStaff { get; private set; }
        public ClientCustomField ClientCustomField { get; private set; }
        public ClientUpgrade ClientUpgrade { get; private set; }
        public ClientCallBack ClientCallBack { get; private set; }

        public int ServiceKey { get; set; }

        public ConfigServices GetConfigServices()
        {
            // When the client section is missing, an empty ConfigServices comes back instead of
            // null, so GetDatabases loops zero times and returns an empty list.
            var section = ResourceManagementHelper.ClientSection(ResourceManagementHelper.OpenClientConfig());
            return section == null ? new ConfigServices() : section.Services;
        }

        public ConfigService GetConfigService(int serviceKey)
        {
            // serviceKey is the position in that list, the same index GetDatabases stores as
            // DODatabase.ServiceKey; OpenClientConfig runs again on each call.
            return GetConfigServices()[serviceKey];
        }

        public List<DODatabase> GetDatabases()
        {
            var databases = new List<DODatabase>();
            ConfigServices services = GetConfigServices();
            // The loop counts by index because that index becomes each database's ServiceKey; with
            // three definitions where only keys 0 and 2 pass, entries tagged 0 come first, then
            // those tagged 2, and key 1 adds nothing.
            for (int key = 0; key < services.Count; key++)
            {
                // A definition whose Server fails the check is skipped before any call, so it adds
                // no entries and raises nothing.
                if (!CheckHostAvailabilityAll(services[key].Server))
                    continue;
                // This asks the one ClientSecurity built in the constructor whichever definition
                // is current, so only the ServiceName and ServiceKey stamped below tell one
                // definition's entries from another's.
                foreach (DODatabase database in ClientSecurity.GetDatabases())
                {
                    database.ServiceName = services[key].Name;
                    database.ServiceKey = key;
                    databases.Add(database);
                }
            }
            return databases;
        }

        public void RefreshClientConfig()
        {
            // RefreshSection makes the next ConfigurationManager read of the section named by
            // ClientConfigSection.SectionName load it again from the configuration file rather
            // than from memory.
            ConfigurationManager.RefreshSection(ClientConfigSection.SectionName);
        }

        public bool CheckHostAvailabilityAll(string server)
        {
            IPAddress address;
            return string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(server, out address) && IPAddress.IsLoopback(address));
        }
    }
}
