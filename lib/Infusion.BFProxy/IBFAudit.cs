using System;
using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    // The contracts of the Infusion business-facade server, one per area. The client (Infusion.BFClient)
    // implements each by calling the server's implementation.
    public partial interface IBFAudit
    {
        void LogException(Exception ex, EventCategory category);

        /// <summary>Locks the record of the type and key for this session; false (or RecordLockException) when another user holds it.</summary>
        bool AcquireLockByType2(string typeName, object key, bool suppressExceptions, bool isExplicitLock);

        void ReleaseLockByType2(string typeName, object key, int userID);
    }
}
