// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public DOFinAccountGL GetGLAccount(int accountID)
        {
            return Records.Copy(_server.Store.Table<DOFinAccountGL>().FirstOrDefault(a => a.AccountID == accountID));
        }

        public DOFinAccountGL GetGLAccountByCode(string accountCode)
        {
            return Records.Copy(_server.Store.Table<DOFinAccountGL>().FirstOrDefault(a => a.AccountCode == accountCode));
        }
    }
}
