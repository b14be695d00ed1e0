using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public int GetNextAuditNum(AuditNumType auditNumType)
        {
            return Channel.GetNextAuditNum(auditNumType);
        }

        public void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum)
        {
            Channel.AttemptAuditNumRollback(auditNumType, auditNum);
        }
    }
}
