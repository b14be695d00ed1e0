/*
 * Administrative ClientSecurity calls for database users and application settings, each forwarded
 * unchanged to Channel.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public List<string> GetCurrentDatabaseUsers(DODatabase database)
        {
            return Channel.GetCurrentDatabaseUsers(database);
        }

        /// <summary>
        /// The setting name and value go to Channel unchecked.
        /// </summary>
        public void UpdateApplicationSettingValue(string settingName, string value) { Channel.UpdateApplicationSettingValue(settingName, value); }
    }
}
