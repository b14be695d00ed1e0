// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.IO;
using System.Linq;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        /// <summary>
        /// Gives back the number taken (auditNum): the counter steps back only while it is the last number handed out and
        /// no saved manual sale holds it (a manual sale takes its number when it is saved).
        /// </summary>
        public void AttemptAuditNumRollback(AuditNumType auditNumType, int auditNum)
        {
            DOAuditNum row = _server.Store.Table<DOAuditNum>().FirstOrDefault(n => n.AuditNumType == auditNumType);
            if (row != null && row.AuditNum == auditNum && !(auditNumType == AuditNumType.OrderManualSaleProduct
                && _server.Store.Table<DOProductTransaction>().Any(t => t.TransactionType == ProductTransactionType.ManualSale && t.OrderNumber == auditNum.ToString())))
                row.AuditNum = auditNum - 1;
        }

        public int GetNextAuditNum(AuditNumType auditNumType)
        {
            var numbers = _server.Store.Table<DOAuditNum>();
            DOAuditNum row = numbers.FirstOrDefault(n => n.AuditNumType == auditNumType);
            if (row == null)
                numbers.Add(row = new DOAuditNum { AuditNumType = auditNumType });
            // A payment posts under its number in the customers' ledger: past the numbers posted there.
            if (auditNumType == AuditNumType.CustomerPayment)
                row.AuditNum = _server.Store.Table<DOCustomerAudit>().Select(a => a.AuditNum).Concat(_server.Store.Table<DOCustomerOpen>().Select(o => o.AuditNumber)).Concat(new[] { row.AuditNum }).Max();
            return ++row.AuditNum;
        }

        /// <summary>The stand-in reads no other program's data files (ICTalk keeps dBase tables): it refuses every conversion and changes nothing.</summary>
        public MemoryStream PerformDataConversion(DataConverterType converterType, string connectionString, byte[] sourceData, string dataPath, out object userData)
        {
            throw new ValidationException(string.Format("The {0} data in {1} cannot be read by this Infusion server, so nothing was converted.", converterType, dataPath));
        }
    }
}
