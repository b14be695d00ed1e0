using Infusion.DataObjects.ImportExport;
using System.Collections.Generic;
using System;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        void SaveQueuedEmail(DOEmail email);
        void SendQueuedEmail(DOEmail email);
        int PurgeSentEmails(DateTime beforeDate);
        /// <summary>The reports' TaxName parameters take the company's name of its tax.</summary>
        void UpdateReportTaxName(string taxName);
        DOUserReportDetail CreateUserReportDetail(DOReport report);
        List<DOImportExportMapping> GetImportExportMappings(int importExportFieldID, int importExportRoutineID);
        void DeleteImportExportMappings(int importExportFieldID, int importExportRoutineID);
        DOImportExportMapping CreateImportExportMapping();
        void SaveImportExportMapping(DOImportExportMapping mapping);
    }
}
