/*
 * Read-only audit queries forwarded to Channel: event logs between two dates, the change keys for
 * an entity, and the change history for one key.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {

        public List<DOEventLog> GetEventLogs(DateTime startDate, DateTime endDate)
        {
            return Channel.GetEventLogs(startDate, endDate);
        }

        public List<DOLookupInternal> GetAuditChangeEntityKeys(InfusionEntity entity)
        {
            return Channel.GetAuditChangeEntityKeys(entity);
        }

        /// <summary>
        /// Takes the same InfusionEntity as GetAuditChangeEntityKeys, plus the entity's id and one
        /// AuditChangeEntityKey.
        /// </summary>
        public List<DOAuditChange> GetAuditChangesByKey(InfusionEntity entity, int entityId, AuditChangeEntityKey key)
        {
            return Channel.GetAuditChangesByKey(entity, entityId, key);
        }
    }
}
