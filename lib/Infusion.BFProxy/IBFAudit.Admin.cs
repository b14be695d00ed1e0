using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {

        /// <summary>The events logged from the start date to the end date, both included.</summary>
        List<DOEventLog> GetEventLogs(DateTime startDate, DateTime endDate);

        /// <summary>The fields of the kind of entity whose changes are logged.</summary>
        List<DOLookupInternal> GetAuditChangeEntityKeys(InfusionEntity entity);

        List<DOAuditChange> GetAuditChangesByKey(InfusionEntity entity, int entityId, AuditChangeEntityKey key);
    }
}
