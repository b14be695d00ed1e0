// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFAudit
    {
        public void LogEvent(EventLogEntryTypeInfusion entryType, EventCategory category, string title, string message)
        {
            _server.Store.Table<DOEventLog>().Add(new DOEventLog
            {
                EventLogID = NextEventLogID(), EventDate = DateTime.Now, Category = category.ToString(),
                EntryType = entryType, Title = title, Message = message
            });
        }
    }
}
