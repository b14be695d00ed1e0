using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Gives back a number that was handed out and not used: the current number goes back to the one given, if no later one was taken.</summary>
        void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum);

        /// <summary>Takes the next number of the kind and returns it.</summary>
        int GetNextAuditNum(AuditNumType auditNumType);
    }
}
