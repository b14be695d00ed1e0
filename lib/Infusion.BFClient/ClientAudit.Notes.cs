/*
 * Records one event by passing its type, category, title and message unchanged to
 * Channel.LogEvent.
 */
using Infusion.BFProxy;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        public void LogEvent(EventLogEntryTypeInfusion entryType, EventCategory category, string title, string message)
        {
            Channel.LogEvent(entryType, category, title, message);
        }
    }
}
