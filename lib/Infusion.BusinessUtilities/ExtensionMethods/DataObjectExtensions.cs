using Infusion.DataObjects.Financials;

namespace Infusion.BusinessUtilities.ExtensionMethods
{
    public static class DataObjectExtensions
    {
        /// <summary>Makes the line a new record: it has no ID and no reference yet.</summary>
        public static void ReinitializeDOBase(this DOFinBankStatementTran tran)
        {
            tran.BankStatementTranID = 0;
            tran.Reference = null;
        }
    }
}
