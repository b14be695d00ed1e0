// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        /// <summary>The user names of the open sessions (the server's own and those in its store) on the database.</summary>
        public List<string> GetCurrentDatabaseUsers(DODatabase database)
        {
            var sessions = _server.Store.Table<DOUserSession>().ToList();
            if (_server.CurrentSession != null && !sessions.Contains(_server.CurrentSession))
                sessions.Add(_server.CurrentSession);
            return sessions
                .Where(s => s.CurrentDatabase != null && s.CurrentDatabase.PhysicalDatabaseName == database.PhysicalDatabaseName)
                .Select(s => s.User.Username).ToList();
        }

        public void UpdateApplicationSettingValue(string settingName, string value)
        {
            _server.Store.Table<DOApplicationSettingContext>().Single().SetApplicationSettingValue(settingName, value);
        }
    }
}
