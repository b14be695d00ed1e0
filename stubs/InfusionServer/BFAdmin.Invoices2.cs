// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        public int GetNextAuditNum(AuditNumType auditNumType)
        {
            var numbers = _server.Store.Table<DOAuditNum>();
            var row = numbers.FirstOrDefault(n => n.AuditNumType == auditNumType);
            if (row == null)
                numbers.Add(row = new DOAuditNum { AuditNumType = auditNumType });
            return ++row.AuditNum;
        }

        public void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum)
        {
            var row = _server.Store.Table<DOAuditNum>().FirstOrDefault(n => n.AuditNumType == auditNumType);
            if (row != null && row.AuditNum == auditNum)
                row.AuditNum--;
        }
    }
}
