// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        /// <summary>The latest rate of the company's tax region that took effect by the day (0 when none has).</summary>
        public double GetCurrentTaxRate(DateTime date, DOCountry country)
        {
            int region = _server.Store.Table<DOApplicationSettingContext>().Single().Financials_TaxRegion;
            DOFinTaxRate rate = _server.Store.Table<DOFinTaxRate>()
                .Where(r => !r.IsDeleted && r.TaxRegionID == region && r.EffectiveDate <= date)
                .OrderByDescending(r => r.EffectiveDate).FirstOrDefault();
            return rate == null ? 0 : rate.Rate;
        }
    }
}
