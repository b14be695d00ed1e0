using System;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public void SaveQueuedEmail(DOEmail email) { Channel.SaveQueuedEmail(email); }
        public void SendQueuedEmail(DOEmail email) { Channel.SendQueuedEmail(email); }
        public int PurgeSentEmails(DateTime beforeDate) { return Channel.PurgeSentEmails(beforeDate); }
        public void UpdateReportTaxName(string taxName) { Channel.UpdateReportTaxName(taxName); }
        public DOUserReportDetail CreateUserReportDetail(DOReport report) { return Channel.CreateUserReportDetail(report); }
    }
}
