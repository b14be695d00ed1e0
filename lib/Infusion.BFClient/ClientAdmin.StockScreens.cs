using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum)
        {
            Channel.AttemptAuditNumRollback(auditNumType, auditNum);
        }

        public int GetNextAuditNum(AuditNumType auditNumType)
        {
            return Channel.GetNextAuditNum(auditNumType);
        }
    }
}
