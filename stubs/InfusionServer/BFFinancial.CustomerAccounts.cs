// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        /// <summary>The group's rates add up to its rate; a line's amount (TaxLineItem) includes its tax.</summary>
        public decimal CalculateTaxAmount(int taxGroupID, int entityID, decimal amount, DateTime date, TaxModeType taxMode)
        {
            DOFinTaxGroup group = _server.Store.Table<DOFinTaxGroup>().FirstOrDefault(g => g.TaxGroupID == taxGroupID);
            if (group == null || group.TaxRates == null)
                return 0;
            var rateIDs = group.TaxRates.Select(r => r.TaxRateID).ToList();
            decimal rate = (decimal)_server.Store.Table<DOFinTaxRate>().Where(r => !r.IsDeleted && rateIDs.Contains(r.FinTaxRateID)).Sum(r => r.Rate);
            return Math.Round(amount * rate / (100 + rate), 2);
        }
    }
}
