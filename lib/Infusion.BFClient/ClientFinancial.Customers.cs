using System.Collections.Generic;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
    }
}
