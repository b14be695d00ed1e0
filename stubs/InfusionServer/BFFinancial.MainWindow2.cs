// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public double GetNewSortNumber(int accountID, int nearestAccountID)
        {
            return (Accounts.First(a => a.AccountID == accountID).SortNumber + Accounts.First(a => a.AccountID == nearestAccountID).SortNumber) / 2;
        }

        public DOFinJournalBatch CreateJournalBatch()
        {
            return new DOFinJournalBatch { Journals = new List<DOFinJournal>() };
        }

        public List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID)
        {
            return Records.CopyAll(_server.Store.Table<DOFinReprintReportTransactionAudit>().Where(t => t.ReprintReportID == reprintReportID));
        }
    }
}
