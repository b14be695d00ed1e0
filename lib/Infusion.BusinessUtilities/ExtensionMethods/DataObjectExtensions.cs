using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.BusinessUtilities.ExtensionMethods
{
    public static class DataObjectExtensions
    {
        /// <summary>A copy of the object and all it holds.</summary>
        public static T DeepClone<T>(this T source)
        {
            return GlobalFunctions.DeepClone(source);
        }

        /// <summary>Makes the line a new record: it has no ID and no reference yet.</summary>
        public static void ReinitializeDOBase(this DOFinBankStatementTran tran)
        {
            tran.BankStatementTranID = 0;
            tran.Reference = null;
        }
    }
}
