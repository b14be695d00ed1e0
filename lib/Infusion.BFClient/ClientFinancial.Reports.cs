/*
 * Lists the saved reprint reports and, for one report id, its transaction audit rows; both are
 * single calls on the inherited Channel with results returned unchanged.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public List<DOFinReprintReport> GetReprintReports()
        {
            return Channel.GetReprintReports();
        }

        public List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID)
        {
            return Channel.GetReprintReportTransactionsByReprintReportID(reprintReportID);
        }
    }
}
