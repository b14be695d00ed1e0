/*
 * Binds ClientAudit to IBFAudit through ClientBase and forwards exception logging and the
 * type-name lock calls that carry the explicit-lock flag or a user id.
 */
using System;
using Infusion.BFProxy;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit : ClientBase<IBFAudit>, IBFAudit
    {
        public ClientAudit(IServiceProvider server) : base(server) { }

        /// <summary>
        /// The one-argument LogException overload sends EventCategory.Unknown straight to Channel
        /// instead of going through this method.
        /// </summary>
        public void LogException(Exception ex, EventCategory category)
        {
            Channel.LogException(ex, category);
        }

        /// <summary>
        /// The three-argument overload calls this method with isExplicitLock set to true.
        /// </summary>
        public bool AcquireLockByType2(string typeName, object key, bool suppressExceptions, bool isExplicitLock)
        {
            return Channel.AcquireLockByType2(typeName, key, suppressExceptions, isExplicitLock);
        }

        /// <summary>
        /// Unlike ReleaseLockByType1, this release takes a userID as well as typeName and key.
        /// </summary>
        public void ReleaseLockByType2(string typeName, object key, int userID)
        {
            Channel.ReleaseLockByType2(typeName, key, userID);
        }
    }
}
