// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DataDynamics.ActiveReports.Document;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.ImportExport;

namespace InfusionServer
{
    public partial class BFCommon
    {
        /// <summary>A value a user saved for a report's parameter under a parameter set.</summary>
        [DataContract]
        private class SavedParameterValue
        {
            [DataMember] public int ReportID;
            [DataMember] public int UserID;
            [DataMember] public int ParameterSetID;
            [DataMember] public string Code;
            [DataMember] public object Value;
            [DataMember] public string RangeValueFrom;
            [DataMember] public string RangeValueTo;
        }

        /// <summary>The layout file of a custom report.</summary>
        [DataContract]
        private class CustomReportLayout
        {
            [DataMember] public int CustomReportID;
            [DataMember] public byte[] Content;
        }

        private List<DOReport> Reports
        {
            get { return _server.Store.Table<DOReport>(); }
        }

        public List<DOReport> GetReports(ReportType reportType)
        {
            return Reports.Where(r => r.ReportType == reportType).Select(r => Copy(r)).ToList();
        }

        public List<DOReport> GetReportLists()
        {
            return Reports.Select(r => Copy(r)).ToList();
        }

        /// <remarks>Which of the parameters the panel shows (displayType) is the panel's business: all come back.</remarks>
        public DOReport GetReport(string fileName, int userID, int parameterSetID, ReportParameterDisplayType displayType)
        {
            DOReport stored = Reports.FirstOrDefault(r => r.FileName == fileName);
            if (stored == null)
                return null;
            DOReport report = Copy(stored);
            foreach (var saved in _server.Store.Table<SavedParameterValue>().Where(v =>
                v.ReportID == report.ReportID && v.UserID == userID && v.ParameterSetID == parameterSetID))
            {
                DOReportParameter parameter = report.Parameters.FirstOrDefault(p => p.Code == saved.Code);
                if (parameter == null)
                    continue;
                parameter.Value = saved.Value;
                parameter.RangeValueFrom = saved.RangeValueFrom;
                parameter.RangeValueTo = saved.RangeValueTo;
            }
            return report;
        }

        public DOReport GetReportByFileNameCached(string fileName)
        {
            DOReport stored = Reports.FirstOrDefault(r => r.FileName == fileName);
            return stored == null ? null : Copy(stored);
        }

        public DOReportParameter CreateReportParameter()
        {
            return new DOReportParameter { IsValid = true };
        }

        /// <summary>
        /// Renders the report's title, the value of each of its parameters and a line per store record it is about that they
        /// select ("No Data" when none), with the fields its edited layout names, if it has one; userData is the report's file name.
        /// </summary>
        public MemoryStream RunReport(DOReport report, out object userData)
        {
            userData = report.FileName;
            List<string> lines = ReportRecords.Lines(_server.Store, report, EditedLayout(report)) ?? new List<string>();
            if (lines.Count == 0)
                lines.Add("No Data");
            return Render(report, ParameterLines(report).Concat(lines));
        }

        /// <summary>The layout of the report's latest edited copy (ReportEditor), if any.</summary>
        private string EditedLayout(DOReport report)
        {
            DOCustomReport customReport = _server.Store.Table<DOCustomReport>()
                .LastOrDefault(r => r.ParentReport != null && r.ParentReport.ReportID == report.ReportID);
            CustomReportLayout layout = customReport == null ? null : FindLayout(customReport);
            return layout == null ? null : System.Text.Encoding.UTF8.GetString(layout.Content);
        }

        /// <summary>Renders the report's title, its parameters and a line per row of the data ("No Data" when it has none).</summary>
        public MemoryStream LoadAndRunReport(DOReport report, DataTable dataSource, out object userData)
        {
            userData = report.FileName;
            var rows = dataSource.Rows.Cast<DataRow>()
                .Select(row => string.Join("\t", row.ItemArray.Select(item => Convert.ToString(item, CultureInfo.InvariantCulture))))
                .ToList();
            if (rows.Count == 0)
                rows.Add("No Data");
            return Render(report, ParameterLines(report).Concat(rows));
        }

        public DOReport SaveReportParameterValues(DOReport report, int parameterSetID)
        {
            var saved = _server.Store.Table<SavedParameterValue>();
            saved.RemoveAll(v => v.ReportID == report.ReportID && v.UserID == _server.CurrentUserID && v.ParameterSetID == parameterSetID);
            saved.AddRange(report.Parameters.Select(p => new SavedParameterValue
            {
                ReportID = report.ReportID,
                UserID = _server.CurrentUserID,
                ParameterSetID = parameterSetID,
                Code = p.Code,
                Value = p.Value,
                RangeValueFrom = p.RangeValueFrom,
                RangeValueTo = p.RangeValueTo
            }));
            return report;
        }

        public DOReport PurgeReportParameterValues(DOReport report, int parameterSetID)
        {
            _server.Store.Table<SavedParameterValue>().RemoveAll(v =>
                v.ReportID == report.ReportID && v.UserID == _server.CurrentUserID && v.ParameterSetID == parameterSetID);
            DOReport stored = Reports.FirstOrDefault(r => r.ReportID == report.ReportID);
            return stored == null ? report : Copy(stored);
        }

        public List<DOCustomReport> GetCustomReportLists()
        {
            return _server.Store.Table<DOCustomReport>().CopyAll();
        }

        /// <summary>The stand-in holds no layout of a standard report, so the copy starts with an empty one.</summary>
        public void SaveReportEditableCopy(DOReport report, bool isCommon)
        {
            SaveLayout(AddCustomReport(report, isCommon), new byte[0]);
        }

        public void SaveReportEditableCopyWithFile(DOReport report, bool isCommon, string fileName, DOCustomReport customReport)
        {
            byte[] content = File.ReadAllBytes(fileName);
            File.Delete(fileName);
            SaveLayout(customReport ?? AddCustomReport(report, isCommon), content);
        }

        public long GetReportToEditFileSize(DOCustomReport customReport)
        {
            CustomReportLayout layout = FindLayout(customReport);
            return layout == null ? 0 : layout.Content.Length;
        }

        public MemoryStream GetReportToEditFromStream(DOCustomReport customReport, int length, long offset)
        {
            byte[] content = FindLayout(customReport).Content;
            var stream = new MemoryStream();
            stream.Write(content, (int)offset, Math.Min(length, content.Length - (int)offset));
            stream.Position = 0;
            return stream;
        }

        public void DeleteReportEditable(DOCustomReport customReport)
        {
            _server.Store.Table<DOCustomReport>().RemoveAll(r => r.CustomReportID == customReport.CustomReportID);
            _server.Store.Table<CustomReportLayout>().RemoveAll(l => l.CustomReportID == customReport.CustomReportID);
        }

        private DOCustomReport AddCustomReport(DOReport report, bool isCommon)
        {
            var customReports = _server.Store.Table<DOCustomReport>();
            var customReport = new DOCustomReport
            {
                CustomReportID = customReports.Select(r => r.CustomReportID).DefaultIfEmpty().Max() + 1,
                DisplayName = report.DefaultTitle,
                IsCommon = isCommon,
                ParentReport = report
            };
            customReports.Add(customReport);
            return customReport;
        }

        private void SaveLayout(DOCustomReport customReport, byte[] content)
        {
            var layouts = _server.Store.Table<CustomReportLayout>();
            layouts.RemoveAll(l => l.CustomReportID == customReport.CustomReportID);
            layouts.Add(new CustomReportLayout { CustomReportID = customReport.CustomReportID, Content = content });
        }

        private CustomReportLayout FindLayout(DOCustomReport customReport)
        {
            return _server.Store.Table<CustomReportLayout>().FirstOrDefault(l => l.CustomReportID == customReport.CustomReportID);
        }

        private static IEnumerable<string> ParameterLines(DOReport report)
        {
            return report.Parameters.Select(p => p.Code + ": " + (p.Value != null
                ? Convert.ToString(p.Value, CultureInfo.InvariantCulture)
                : p.RangeValueFrom + " - " + p.RangeValueTo));
        }

        private static MemoryStream Render(DOReport report, IEnumerable<string> lines)
        {
            var document = new Document();
            document.Pages.Add(string.Join(Environment.NewLine, new[] { report.DefaultTitle }.Concat(lines)));
            var stream = new MemoryStream();
            document.Save(stream);
            stream.Position = 0;
            return stream;
        }

        private static T Copy<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        public void UpdateReportTaxName(string taxName)
        {
            foreach (DOReport report in _server.Store.Table<DOReport>())
                foreach (DOReportParameter parameter in (report.Parameters ?? new List<DOReportParameter>()).Where(p => p.Code == "TaxName"))
                    parameter.Value = taxName;
        }

        public DOUserReportDetail CreateUserReportDetail(DOReport report)
        {
            return new DOUserReportDetail();
        }
    }
}
