using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Takes the next number of the sequence.</summary>
        int GetNextAuditNum(AuditNumType auditNumType);

        /// <summary>Gives the number back to the sequence when it is still the last one taken.</summary>
        void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum);
    }
}
