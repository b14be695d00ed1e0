// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFAudit : IBFAudit
    {
        private readonly Server _server;
        private readonly Dictionary<string, int> _locks = new Dictionary<string, int>();

        public BFAudit(Server server)
        {
            _server = server;
        }

        public void LogException(Exception ex, EventCategory category)
        {
            _server.Store.Table<DOEventLog>().Add(new DOEventLog { EventLogID = NextEventLogID(), EventDate = DateTime.Now, Category = category.ToString(), Message = ex.ToString() });
        }

        public bool AcquireLockByType2(string typeName, object key, bool suppressExceptions, bool isExplicitLock)
        {
            string lockKey = typeName + "|" + key;
            int holder;
            if (_locks.TryGetValue(lockKey, out holder) && holder != _server.CurrentUserID)
            {
                if (suppressExceptions)
                    return false;
                throw new RecordLockException("The record " + key + " is locked by another user.") { UserID = holder };
            }
            _locks[lockKey] = _server.CurrentUserID;
            return true;
        }

        public void ReleaseLockByType2(string typeName, object key, int userID)
        {
            string lockKey = typeName + "|" + key;
            int holder;
            if (_locks.TryGetValue(lockKey, out holder) && holder == userID)
                _locks.Remove(lockKey);
        }
    }
}
