// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Linq;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        public void RestoreDatabaseFactoryDefaults(string databaseFileName)
        {
            DatabaseRestore(databaseFileName);
        }

        public bool CloseFinancialYear(bool closeOff, bool reclosePriorYear, DateTime toDate)
        {
            if (!reclosePriorYear)
            {
                DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().First();
                settings.System_FinancialYear = settings.System_FinancialYear.AddYears(1);
            }
            return true;
        }
    }
}
