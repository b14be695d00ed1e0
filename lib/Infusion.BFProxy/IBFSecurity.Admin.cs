using System.Collections.Generic;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>The user names of the sessions open on the database.</summary>
        List<string> GetCurrentDatabaseUsers(DODatabase database);

        /// <summary>Sets one company setting (named "FixedAsset.JournalExportPath" for FixedAsset_JournalExportPath) on the server.</summary>
        void UpdateApplicationSettingValue(string settingName, string value);
    }
}
