using System;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        /// <summary>Logs an exception that its caller files under no category.</summary>
        public void LogException(Exception ex)
        {
            Channel.LogException(ex, EventCategory.Unknown);
        }
    }
}
