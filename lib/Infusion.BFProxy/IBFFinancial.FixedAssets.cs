/*
 * Adds two ways to fetch a general-ledger account to IBFFinancial: by ID or by code.
 */
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        DOFinAccountGL GetGLAccount(int accountID);

        DOFinAccountGL GetGLAccountByCode(string accountCode);
    }
}
