using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The cashbook reports that can be printed again.</summary>
        List<DOFinReprintReport> GetReprintReports();
    }
}
