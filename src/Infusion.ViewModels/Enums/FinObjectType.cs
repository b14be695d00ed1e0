using Infusion.CommonUtilities;

namespace Infusion.ViewModels.Enums
{
    /// <summary>
    /// The kinds of general-ledger account that the conversion balances screen tells apart, by the names it gives
    /// them: Members of the DOFinAccountGLfinObjectType lookup, as the opening year screen lists the same kinds
    /// (an account posted to, a reconciliations and allocations account) and the closing-stock inventory nominal.
    /// </summary>
    public static class FinObjectType
    {
        public const int ProfitLoss = FinancialObjectType.InventoryNominal;
        public const int BalanceSheet = FinancialObjectType.GLAccount;
        public const int User1 = FinancialObjectType.ReconciliationsAllocations;
    }
}
