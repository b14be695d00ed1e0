using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public double GetNewSortNumber(int accountID, int nearestAccountID)
        {
            return Channel.GetNewSortNumber(accountID, nearestAccountID);
        }

        /// <summary>The hidden account that totals the grouping account.</summary>
        public DOFinAccountGL GetTotalingAccount(DOFinAccountGL groupAccount)
        {
            return Channel.GetHiddenTotalingAccount(groupAccount.AccountID);
        }

        public DOFinJournalBatch CreateJournalBatch()
        {
            return Channel.CreateJournalBatch();
        }

        public List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID)
        {
            return Channel.GetReprintReportTransactionsByReprintReportID(reprintReportID);
        }
    }
}
