/*
 * General ledger account lookup by numeric id or by account code string, each forwarded unchanged
 * to the inherited Channel.
 */
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public DOFinAccountGL GetGLAccount(int accountID)
        {
            return Channel.GetGLAccount(accountID);
        }

        public DOFinAccountGL GetGLAccountByCode(string accountCode)
        {
            return Channel.GetGLAccountByCode(accountCode);
        }
    }
}
