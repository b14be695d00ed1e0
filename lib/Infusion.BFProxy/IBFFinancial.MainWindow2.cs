using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The sort number half way between the two accounts': an account put between them sorts there.</summary>
        double GetNewSortNumber(int accountID, int nearestAccountID);

        /// <summary>A new journal batch, not saved yet.</summary>
        DOFinJournalBatch CreateJournalBatch();

        /// <summary>The processed transactions (by audit number) that the reprintable report covers.</summary>
        List<DOFinReprintReportTransactionAudit> GetReprintReportTransactionsByReprintReportID(int reprintReportID);
    }
}
