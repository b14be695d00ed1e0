// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public DOFinTaxRate GetTaxRateByTaxGroupID(int taxGroupID, DateTime date)
        {
            return Records.Copy(_server.Store.Table<DOFinTaxRate>()
                .Where(r => r.TaxGroupID == taxGroupID && r.EffectiveDate.Date <= date.Date)
                .OrderByDescending(r => r.EffectiveDate).FirstOrDefault());
        }
    }
}
