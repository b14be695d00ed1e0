using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
        /// <summary>Writes an event to the server's event log.</summary>
        void LogEvent(EventLogEntryTypeInfusion entryType, EventCategory category, string title, string message);
    }
}
