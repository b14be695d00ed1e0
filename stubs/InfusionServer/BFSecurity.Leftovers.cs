// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        public void UpdateApplicationSettingValue(string settingName, string value)
        {
            _server.Store.Table<DOApplicationSettingContext>().Single().SetApplicationSettingValue(settingName, value);
        }
    }
}
