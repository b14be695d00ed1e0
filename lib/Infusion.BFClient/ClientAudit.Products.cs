/*
 * Lock calls come in two forms, by type name and by record object, and each form takes a key.
 * Acquire and release go straight to Channel, and acquire returns the channel's bool.
 */
using System;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAudit
    {

        /// <summary>
        /// suppressExceptions is passed on, so how a failed lock surfaces is decided behind
        /// Channel, not here.
        /// </summary>
        public bool AcquireLockByType1(string typeName, object key, bool suppressExceptions)
        {
            return Channel.AcquireLockByType1(typeName, key, suppressExceptions);
        }

        public void ReleaseLockByType1(string typeName, object key)
        {
            Channel.ReleaseLockByType1(typeName, key);
        }

        public bool AcquireLockByObject1(object record, object key, bool suppressExceptions)
        {
            return Channel.AcquireLockByObject1(record, key, suppressExceptions);
        }

        /// <summary>
        /// Takes the same record and key arguments as AcquireLockByObject1, without
        /// suppressExceptions.
        /// </summary>
        public void ReleaseLockByObject1(object record, object key)
        {
            Channel.ReleaseLockByObject1(record, key);
        }
    }
}
