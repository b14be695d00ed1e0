using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        List<DOFinTaxGroup> GetTaxGroups(bool includeDeleted);
    }
}
