// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public void SaveQueuedEmail(DOEmail email)
        {
            _server.Store.Table<DOEmail>().Save(email, e => e.EmailID, (e, id) => e.EmailID = id);
        }

        public int PurgeSentEmails(DateTime beforeDate)
        {
            return _server.Store.Table<DOEmail>().RemoveAll(e => e.SentDate.HasValue && e.SentDate.Value < beforeDate);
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

        private List<DOImportExportMapping> Mappings
        {
            get { return _server.Store.Table<DOImportExportMapping>(); }
        }

        public List<DOImportExportMapping> GetImportExportMappings(int importExportFieldID, int importExportRoutineID)
        {
            return Mappings.Where(m => m.ImportExportFieldID == importExportFieldID && m.ImportExportRoutineID == importExportRoutineID).CopyAll();
        }

        public void DeleteImportExportMappings(int importExportFieldID, int importExportRoutineID)
        {
            Mappings.RemoveAll(m => m.ImportExportFieldID == importExportFieldID && m.ImportExportRoutineID == importExportRoutineID);
        }

        public DOImportExportMapping CreateImportExportMapping()
        {
            return new DOImportExportMapping();
        }

        public void SaveImportExportMapping(DOImportExportMapping mapping)
        {
            Mappings.Save(mapping, m => m.ImportExportMappingID, (m, id) => m.ImportExportMappingID = id);
        }
    }
}
