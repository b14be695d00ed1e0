/*
 * A reprintable cashbook report as a data contract. DOFinDailyBanking rows and
 * DOFinReprintReportTransactionAudit rows point back to it by storing its ReprintReportID.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A cashbook report that can be printed again.</summary>
    [DataContract]
    public class DOFinReprintReport
    {
        [DataMember] public bool IsReprint { get; set; }
        [DataMember] public int ReprintReportID { get; set; }
        [DataMember] public int ReportID { get; set; }
        [DataMember] public ReportType Type { get; set; }
        [DataMember] public string Source { get; set; }
        /// <summary>
        /// Audit is an int, but DOFinDailyBanking.AuditNumber is a long, so an audit number above
        /// 2,147,483,647 does not fit here.
        /// </summary>
        [DataMember] public int Audit { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public string Bankac { get; set; }
        [DataMember] public string Bankname { get; set; }
        [DataMember] public string BankAccountNumber { get; set; }
        [DataMember] public string Bankref { get; set; }
        [DataMember] public string Detail { get; set; }
        /// <summary>
        /// Openbal and Value are doubles, while DOFinDailyBanking.Credit is a decimal.
        /// </summary>
        [DataMember] public double Openbal { get; set; }
        [DataMember] public double Value { get; set; }
        [DataMember] public bool IsFirstPrint { get; set; }
    }
}
