using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A processed bank-import transaction that a reprintable report covers, by its audit number.</summary>
    [DataContract]
    public class DOFinReprintReportTransactionAudit
    {
        [DataMember] public int ReprintReportID { get; set; }
        [DataMember] public int ProcessedTranAuditNum { get; set; }
    }
}
