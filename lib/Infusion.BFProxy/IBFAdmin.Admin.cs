using System.Collections.Generic;
using System.IO;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>The server folder that backups are written to and listed from.</summary>
        string GetDefaultBackupFolder();
        void SetDefaultBackupFolder(string folder);

        /// <summary>Writes a backup of the company database to the default backup folder; returns its file name.</summary>
        string DatabaseBackup();
        long GetBackupFileLength(string backupFile);
        MemoryStream GetBackupFileFromStream(string backupFile, int length, long offset);

        /// <summary>The names of the backup files in the server folder.</summary>
        List<string> GetBackupFiles(string folder);

        /// <summary>Makes an empty server file for a backup that the client sends in parts; returns its path.</summary>
        string StartDatabaseRestoreFromStream(string extension);
        void DatabaseRestoreFromStream(MemoryStream stream, string serverFilePath);

        /// <summary>Replaces the company database with the backup (a name in the default backup folder, or a path).</summary>
        void DatabaseRestore(string backupFile);

        List<DOAdminBackupSchedule> GetAdminBackupScheduleAll();
        List<DOAdminBackupSchedule> GetAdminBackupSchedulesByUser();

        /// <summary>Adds the schedule; null when the same one exists already.</summary>
        DOAdminBackupSchedule AddAdminBackupSchedule(DOAdminBackupSchedule schedule);
        bool DeleteAdminBackupSchedule(DOAdminBackupSchedule schedule, bool isSystem);

        int GetCurrentAuditNum(AuditNumType auditNumType);

        /// <summary>Sets the last number generated; a reduction that is not allowed is logged as a warning.</summary>
        void UpdateAuditNum(AuditNumType auditNumType, int auditNum, bool allowReduction);

        void PurgeStaffMember();
        bool PurgeFixedAssetAll();
        bool PurgeFixedAssetValues();
        void PurgeCashbookBankRec();
        void PurgeCashbookImportRules();
        void PurgeCashbookSavedTrans();
        void PurgeCashbookTax();
        void PurgeFinancialTransactions();
        void PurgeFinancialBudgets();
        void PurgeSystemInfo();

        /// <summary>The company's tax rate (a percentage) in force on the day.</summary>
        double GetCurrentTaxRate(DateTime date, DOCountry country);

        List<DOImportExportRoutine> GetImportExportRoutines(ImportExportType routineType);

        DOImportExportRoutine GetImportExportRoutineByID(int importExportRoutineID);

        DOImportExportRoutine CreateNewImportExportRoutine(ImportExportType routineType, ImportExportFileType fileType, int routineDataType, string name);

        void SaveImportExportRoutine(DOImportExportRoutine routine);

        void DeleteImportExportRoutine(DOImportExportRoutine routine);

        /// <summary>The kinds of data that routines import or export (ImportRoutineDataTypes).</summary>
        List<DOLookupInternal> GetImportExportDataTypes(ImportExportType routineType);

        /// <summary>The fields that routines of the kind of data can read or write.</summary>
        List<DOImportExportField> GetImportExportAvailableFields(ImportExportType routineType, int routineDataType);

        /// <summary>The conditions that exports of the kind of data can ask for.</summary>
        List<DOImportExportParameter> GetImportExportAvailableParameters(int routineDataType, List<DOImportExportField> selectedFields);

        List<DOImportExportParameter> GetImportExportRoutineParameters(int importExportRoutineID);

        /// <summary>Adds a record of the routine's kind of data for each line of the CSV file; says how many it added.</summary>
        string ImportData(DOImportExportRoutine routine, MemoryStream file);

        /// <summary>The server file that holds the routine's kind of data as CSV, or null when there is none.</summary>
        string ExportData(DOImportExportRoutine routine);
    }
}
