/*
 * Admin helpers forwarded to Channel: existence checks on the file and folder paths given, the
 * queued email list, and import/export mappings read, created, saved and deleted.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public bool FileExists(string path) { return Channel.FileExists(path); }
        public bool FolderExists(string path) { return Channel.FolderExists(path); }
        public List<DOEmail> GetQueuedEmails() { return Channel.GetQueuedEmails(); }

        /// <summary>
        /// Mappings are selected by both a field ID and a routine ID, and
        /// DeleteImportExportMappings below takes the same pair.
        /// </summary>
        public List<DOImportExportMapping> GetImportExportMappings(int importExportFieldID, int importExportRoutineID)
        {
            return Channel.GetImportExportMappings(importExportFieldID, importExportRoutineID);
        }

        public void DeleteImportExportMappings(int importExportFieldID, int importExportRoutineID) { Channel.DeleteImportExportMappings(importExportFieldID, importExportRoutineID); }

        /// <summary>
        /// Takes no arguments and returns a DOImportExportMapping, the same type that
        /// SaveImportExportMapping accepts.
        /// </summary>
        public DOImportExportMapping CreateImportExportMapping() { return Channel.CreateImportExportMapping(); }

        public void SaveImportExportMapping(DOImportExportMapping mapping) { Channel.SaveImportExportMapping(mapping); }
    }
}
