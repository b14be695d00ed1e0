// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public List<DOFinReprintReport> GetReprintReports()
        {
            return _server.Store.Table<DOFinReprintReport>().CopyAll();
        }

        public List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID)
        {
            return Records.CopyAll(_server.Store.Table<DOFinReprintReportTransactionAudit>().Where(t => t.ReprintReportID == reprintReportID));
        }
    }
}
