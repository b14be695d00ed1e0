// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFAudit
    {

        public List<DOEventLog> GetEventLogs(DateTime startDate, DateTime endDate)
        {
            return _server.Store.Table<DOEventLog>()
                .Where(e => e.EventDate.Date >= startDate.Date && e.EventDate.Date <= endDate.Date)
                .OrderBy(e => e.EventDate).CopyAll();
        }

        public List<DOLookupInternal> GetAuditChangeEntityKeys(InfusionEntity entity)
        {
            return _server.Store.Table<DOAuditChange>().Where(c => c.Entity == entity)
                .GroupBy(c => c.AuditKey).OrderBy(g => g.Key)
                .Select(g => new DOLookupInternal { Member = (int)g.Key, Description = g.First().AuditDesc }).ToList();
        }

        public List<DOAuditChange> GetAuditChangesByKey(InfusionEntity entity, int entityId, AuditChangeEntityKey key)
        {
            return _server.Store.Table<DOAuditChange>()
                .Where(c => c.Entity == entity && c.EntityID == entityId && c.AuditKey == key).CopyAll();
        }

        private int NextEventLogID()
        {
            return _server.Store.Table<DOEventLog>().Select(e => e.EventLogID).DefaultIfEmpty().Max() + 1;
        }
    }
}
