// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataDynamics.ActiveReports.Document;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public DOReportDto CheckGLIntegrity()
        {
            List<DOFinJournal> journals = Ledger.Where(j => !j.IsDeleted).ToList();
            var lines = journals.GroupBy(j => j.JournalDate.Date)
                .Where(day => Math.Round(day.Sum(j => j.Amount), 2) != 0)
                .Select(day => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}: journals out of balance by {1:0.00}", day.Key, day.Sum(j => j.Amount)))
                .Concat(journals.Where(j => Accounts.All(a => a.AccountID != j.AccountID))
                    .Select(j => string.Format("Journal {0}: no account {1}", j.JournalID, j.AccountID)))
                .ToList();
            if (lines.Count == 0)
                lines.Add("No problems found.");
            var document = new Document();
            document.Pages.Add(string.Join(Environment.NewLine, new[] { "GL Integrity Check" }.Concat(lines)));
            var stream = new MemoryStream();
            document.Save(stream);
            stream.Position = 0;
            return new DOReportDto { ReportStream = stream, ReportDisplayName = "GL Integrity Check" };
        }
    }
}
