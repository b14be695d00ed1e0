// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFCommon
    {
        /// <summary>The control links are the company's Financials_CtlLnk* settings.</summary>
        public bool IsControlAccount(int accountID)
        {
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().First();
            return accountID != 0 && typeof(DOApplicationSettingContext).GetProperties()
                .Any(p => p.Name.StartsWith("Financials_CtlLnk") && p.PropertyType == typeof(int) && (int)p.GetValue(settings, null) == accountID);
        }
    }
}
