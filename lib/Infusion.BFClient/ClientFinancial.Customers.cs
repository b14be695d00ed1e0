using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public List<DOFinTaxGroup> GetTaxGroups(bool includeDeleted)
        {
            return Channel.GetTaxGroups(includeDeleted);
        }
    }
}
