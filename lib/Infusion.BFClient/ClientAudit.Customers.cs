using System;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
    }
}
