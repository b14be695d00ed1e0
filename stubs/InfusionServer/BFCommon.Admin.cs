// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public List<DOEmail> GetQueuedEmails()
        {
            return _server.Store.Table<DOEmail>().Where(e => !e.IsDeleted && !e.SentDate.HasValue).CopyAll();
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
