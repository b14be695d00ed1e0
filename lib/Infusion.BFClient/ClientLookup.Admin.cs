using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
    }
}
