using System;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        /// <summary>Logs the exception under no particular category.</summary>
        public void LogException(Exception ex)
        {
            LogException(ex, EventCategory.Unknown);
        }
    }
}
