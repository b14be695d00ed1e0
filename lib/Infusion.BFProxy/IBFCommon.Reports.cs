using System.Collections.Generic;
using System.Data;
using System.IO;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.ImportExport;
using System;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>The reports of the type, each with its parameters and parameter sets.</summary>
        List<DOReport> GetReports(ReportType reportType);

        /// <summary>The standard reports, for the report editor to copy from.</summary>
        List<DOReport> GetReportLists();

        /// <summary>The report of the file name, its parameters holding what the user saved under the parameter set.</summary>
        DOReport GetReport(string fileName, int userID, int parameterSetID, ReportParameterDisplayType displayType);

        DOReport GetReportByFileNameCached(string fileName);

        DOReportParameter CreateReportParameter();

        /// <summary>Renders the report with its parameters; userData is what the rendering hands back with it.</summary>
        MemoryStream RunReport(DOReport report, out object userData);

        /// <summary>Renders the report over the rows given.</summary>
        MemoryStream LoadAndRunReport(DOReport report, DataTable dataSource, out object userData);

        /// <summary>Saves the parameters' values for the user under the parameter set.</summary>
        DOReport SaveReportParameterValues(DOReport report, int parameterSetID);

        /// <summary>Drops what the user saved under the parameter set; the report comes back with its defaults.</summary>
        DOReport PurgeReportParameterValues(DOReport report, int parameterSetID);

        List<DOCustomReport> GetCustomReportLists();

        /// <summary>Makes an editable copy of the standard report, for this company or shared (isCommon).</summary>
        void SaveReportEditableCopy(DOReport report, bool isCommon);

        /// <summary>Saves the layout in the server file as the custom report given, or as a new copy of the report when none is.</summary>
        void SaveReportEditableCopyWithFile(DOReport report, bool isCommon, string fileName, DOCustomReport customReport);

        long GetReportToEditFileSize(DOCustomReport customReport);

        /// <summary>Reads length bytes of the custom report's layout from the offset.</summary>
        MemoryStream GetReportToEditFromStream(DOCustomReport customReport, int length, long offset);

        void DeleteReportEditable(DOCustomReport customReport);

        /// <summary>The reports' TaxName parameters take the company's name of its tax.</summary>
        void UpdateReportTaxName(string taxName);

        DOUserReportDetail CreateUserReportDetail(DOReport report);
    }
}
