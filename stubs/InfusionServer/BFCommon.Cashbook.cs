// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFCommon
    {
        /// <summary>The control links are the company's settings named CtlLnk: the Financials_CtlLnk* settings and the Financials.CtlLnk* preferences.</summary>
        public bool IsControlAccount(int accountID)
        {
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().First();
            bool linkedSetting = typeof(DOApplicationSettingContext).GetProperties()
                .Any(p => p.Name.Contains("_CtlLnk") && p.PropertyType == typeof(int) && (int)p.GetValue(settings, null) == accountID);
            bool linkedPreference = _server.Store.Table<DOPreference>()
                .Any(p => p.Name.StartsWith("Financials.CtlLnk") && p.Value == accountID.ToString());
            return accountID != 0 && (linkedSetting || linkedPreference);
        }
    }
}
