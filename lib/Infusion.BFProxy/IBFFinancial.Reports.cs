using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The cashbook reports that can be printed again.</summary>
        List<DOFinReprintReport> GetReprintReports();

        /// <summary>The processed transactions (by audit number) that the reprintable report covers.</summary>
        List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID);
    }
}
