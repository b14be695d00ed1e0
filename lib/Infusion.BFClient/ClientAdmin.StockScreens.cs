/*
 * Audit-number calls and a data conversion, each forwarded to Channel with no state or logic of
 * its own.
 */
using System.IO;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        /// <summary>
        /// Takes the same AuditNumType as GetNextAuditNum below, together with a number of that
        /// type.
        /// </summary>
        public void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum)
        {
            Channel.AttemptAuditNumRollback(auditNumType, auditNum);
        }

        public int GetNextAuditNum(AuditNumType auditNumType)
        {
            return Channel.GetNextAuditNum(auditNumType);
        }

        /// <summary>
        /// The returned stream and userData both come from the Channel call. The wrapper neither
        /// reads nor copies the stream, nor does it read or change the source bytes.
        /// </summary>
        public MemoryStream PerformDataConversion(DataConverterType converterType, string connectionString, byte[] sourceData, string dataPath, out object userData)
        {
            return Channel.PerformDataConversion(converterType, connectionString, sourceData, dataPath, out userData);
        }
    }
}
