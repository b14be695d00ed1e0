/*
 * Report catalogue, run, parameter and editable-copy calls. All of them go to Channel except
 * GetReportByFileNameCached, which goes through ClientCache. An editable report has its own calls:
 * one for its file size, one for a stream read that takes a length and an offset, and one for
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.ImportExport;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public List<DOReport> GetReports(ReportType reportType)
        {
            return Channel.GetReports(reportType);
        }

        public List<DOReport> GetReportLists()
        {
            return Channel.GetReportLists();
        }

        /// <summary>
        /// The parameter set ID and the display type travel with the file name and user ID, and no
        /// lookup happens here.
        /// </summary>
        public DOReport GetReport(string fileName, int userID, int parameterSetID, ReportParameterDisplayType displayType)
        {
            return Channel.GetReport(fileName, userID, parameterSetID, displayType);
        }

        /// <summary>
        /// The first call for a file name asks Channel and stores a serialized copy under the key
        /// "ReportByFileName." plus the name. Later calls return a fresh copy without asking again,
        /// until ClearCache drops a matching prefix or ClientCache.Clear runs. For example,
        /// "Sales.rpt" gives the key "ReportByFileName.Sales.rpt", which
        /// ClearCache("ReportByFileName.") removes. A null answer is not stored, so the next call
        /// asks again.
        /// </summary>
        public DOReport GetReportByFileNameCached(string fileName)
        {
            return ClientCache.Get("ReportByFileName." + fileName, () => Channel.GetReportByFileNameCached(fileName));
        }

        public DOReportParameter CreateReportParameter()
        {
            return Channel.CreateReportParameter();
        }

        /// <summary>
        /// userData is set by the Channel call, and the returned stream is the channel's, returned
        /// without copying.
        /// </summary>
        public MemoryStream RunReport(DOReport report, out object userData)
        {
            return Channel.RunReport(report, out userData);
        }

        /// <summary>
        /// Unlike RunReport, this sends a DataTable alongside the report.
        /// </summary>
        public MemoryStream LoadAndRunReport(DOReport report, DataTable dataSource, out object userData)
        {
            return Channel.LoadAndRunReport(report, dataSource, out userData);
        }

        /// <summary>
        /// The report returned is the channel's value. This wrapper does not change the report
        /// argument itself.
        /// </summary>
        public DOReport SaveReportParameterValues(DOReport report, int parameterSetID)
        {
            return Channel.SaveReportParameterValues(report, parameterSetID);
        }

        /// <summary>
        /// Takes the same report and parameterSetID pair as SaveReportParameterValues, and also
        /// returns the channel's DOReport.
        /// </summary>
        public DOReport PurgeReportParameterValues(DOReport report, int parameterSetID)
        {
            return Channel.PurgeReportParameterValues(report, parameterSetID);
        }

        public List<DOCustomReport> GetCustomReportLists()
        {
            return Channel.GetCustomReportLists();
        }

        public void SaveReportEditableCopy(DOReport report, bool isCommon)
        {
            Channel.SaveReportEditableCopy(report, isCommon);
        }

        /// <summary>
        /// Takes the same report and isCommon as SaveReportEditableCopy, plus a file name and the
        /// DOCustomReport.
        /// </summary>
        public void SaveReportEditableCopyWithFile(DOReport report, bool isCommon, string fileName, DOCustomReport customReport)
        {
            Channel.SaveReportEditableCopyWithFile(report, isCommon, fileName, customReport);
        }

        public long GetReportToEditFileSize(DOCustomReport customReport)
        {
            return Channel.GetReportToEditFileSize(customReport);
        }

        /// <summary>
        /// length and offset pass through unchecked. The size from GetReportToEditFileSize is a
        /// long, like offset.
        /// </summary>
        public MemoryStream GetReportToEditFromStream(DOCustomReport customReport, int length, long offset)
        {
            return Channel.GetReportToEditFromStream(customReport, length, offset);
        }

        public void DeleteReportEditable(DOCustomReport customReport)
        {
            Channel.DeleteReportEditable(customReport);
        }

        public void UpdateReportTaxName(string taxName) { Channel.UpdateReportTaxName(taxName); }

        public DOUserReportDetail CreateUserReportDetail(DOReport report) { return Channel.CreateUserReportDetail(report); }
    }
}
