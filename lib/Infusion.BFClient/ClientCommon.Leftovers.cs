using Infusion.DataObjects.ImportExport;
using System.Collections.Generic;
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

        public List<DOImportExportMapping> GetImportExportMappings(int importExportFieldID, int importExportRoutineID)
        {
            return Channel.GetImportExportMappings(importExportFieldID, importExportRoutineID);
        }

        public void DeleteImportExportMappings(int importExportFieldID, int importExportRoutineID) { Channel.DeleteImportExportMappings(importExportFieldID, importExportRoutineID); }
        public DOImportExportMapping CreateImportExportMapping() { return Channel.CreateImportExportMapping(); }
        public void SaveImportExportMapping(DOImportExportMapping mapping) { Channel.SaveImportExportMapping(mapping); }
    }
}
