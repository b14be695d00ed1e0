// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
    }
}
