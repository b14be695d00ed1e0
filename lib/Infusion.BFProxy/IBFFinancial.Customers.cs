using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
    }
}
