using Infusion.CommonUtilities;

namespace Infusion.ViewModels.Enums
{
    /// <summary>
    /// The kinds of general-ledger account that the conversion balances screen tells apart, by the names it gives
    /// them: more Members of the DOFinAccountGLfinObjectType lookup, beside those of FinancialObjectType.
    /// </summary>
    public static class FinObjectType
    {
        public const int ProfitLoss = FinancialObjectType.InventoryNominal + 1;
        public const int BalanceSheet = FinancialObjectType.InventoryNominal + 2;
        public const int User1 = FinancialObjectType.InventoryNominal + 3;
    }
}
