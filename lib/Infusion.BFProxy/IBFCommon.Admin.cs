/*
 * Declares IBFCommon members for file and folder checks, the queued-e-mail list and import-export
 * mappings.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        bool FileExists(string path);
        bool FolderExists(string path);
        List<DOEmail> GetQueuedEmails();

        /// <summary>
        /// Mappings are read and deleted by the same pair of field and routine IDs, while
        /// CreateImportExportMapping takes neither.
        /// </summary>
        List<DOImportExportMapping> GetImportExportMappings(int importExportFieldID, int importExportRoutineID);

        void DeleteImportExportMappings(int importExportFieldID, int importExportRoutineID);

        DOImportExportMapping CreateImportExportMapping();

        void SaveImportExportMapping(DOImportExportMapping mapping);
    }
}
