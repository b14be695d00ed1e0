using System.IO;
using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Gives back a number that was handed out and not used: the current number goes back to the one given, if no later one was taken.</summary>
        void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum);

        /// <summary>Takes the next number of the kind and returns it.</summary>
        int GetNextAuditNum(AuditNumType auditNumType);

        /// <summary>Converts the other program's data at the path on the server into the company database; returns the conversion report (userData: its name).</summary>
        MemoryStream PerformDataConversion(DataConverterType converterType, string connectionString, byte[] sourceData, string dataPath, out object userData);
    }
}
