/*
 * Forwards the administration calls to the same-named operation on Channel, returning each result
 * unchanged. These cover backups and restores, backup schedules, audit numbers, purges of whole
 * areas of data, the current tax rate and import/export routines. Nothing here checks arguments,
 * catches errors or keeps state between calls, so what happens on null, a missing file or a
 * failure is decided by Channel alone. Backups are downloaded and restores uploaded in pieces over
 * several calls, and the caller drives that sequence.
 */
using System.Collections.Generic;
using System.IO;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public string GetDefaultBackupFolder() { return Channel.GetDefaultBackupFolder(); }
        public void SetDefaultBackupFolder(string folder) { Channel.SetDefaultBackupFolder(folder); }
        public string DatabaseBackup() { return Channel.DatabaseBackup(); }
        public long GetBackupFileLength(string backupFile) { return Channel.GetBackupFileLength(backupFile); }
        /// <summary>
        /// No read position is kept: each piece is named only by the offset and length the caller
        /// passes, so the caller must track how far it has read across calls.
        /// </summary>
        public MemoryStream GetBackupFileFromStream(string backupFile, int length, long offset) { return Channel.GetBackupFileFromStream(backupFile, length, offset); }
        public List<string> GetBackupFiles(string folder) { return Channel.GetBackupFiles(folder); }
        /// <summary>
        /// StartDatabaseRestoreFromStream's result is only returned. Nothing here links it to the
        /// later DatabaseRestoreFromStream calls, which name their target by the serverFilePath the
        /// caller passes each time.
        /// </summary>
        public string StartDatabaseRestoreFromStream(string extension) { return Channel.StartDatabaseRestoreFromStream(extension); }
        public void DatabaseRestoreFromStream(MemoryStream stream, string serverFilePath) { Channel.DatabaseRestoreFromStream(stream, serverFilePath); }
        public void DatabaseRestore(string backupFile) { Channel.DatabaseRestore(backupFile); }
        public List<DOAdminBackupSchedule> GetAdminBackupScheduleAll() { return Channel.GetAdminBackupScheduleAll(); }
        public List<DOAdminBackupSchedule> GetAdminBackupSchedulesByUser() { return Channel.GetAdminBackupSchedulesByUser(); }
        public DOAdminBackupSchedule AddAdminBackupSchedule(DOAdminBackupSchedule schedule) { return Channel.AddAdminBackupSchedule(schedule); }
        public bool DeleteAdminBackupSchedule(DOAdminBackupSchedule schedule, bool isSystem) { return Channel.DeleteAdminBackupSchedule(schedule, isSystem); }
        public int GetCurrentAuditNum(AuditNumType auditNumType) { return Channel.GetCurrentAuditNum(auditNumType); }
        public void UpdateAuditNum(AuditNumType auditNumType, int auditNum, bool allowReduction) { Channel.UpdateAuditNum(auditNumType, auditNum, allowReduction); }
        /// <summary>
        /// The purges take no argument, so what each one removes is fixed by the operation alone.
        /// The staff, cashbook, financial and system purges return nothing, while the two
        /// fixed-asset purges hand back Channel's bool.
        /// </summary>
        public void PurgeStaffMember() { Channel.PurgeStaffMember(); }
        public bool PurgeFixedAssetAll() { return Channel.PurgeFixedAssetAll(); }
        public bool PurgeFixedAssetValues() { return Channel.PurgeFixedAssetValues(); }
        public void PurgeCashbookBankRec() { Channel.PurgeCashbookBankRec(); }
        public void PurgeCashbookImportRules() { Channel.PurgeCashbookImportRules(); }
        public void PurgeCashbookSavedTrans() { Channel.PurgeCashbookSavedTrans(); }
        public void PurgeCashbookTax() { Channel.PurgeCashbookTax(); }
        public void PurgeFinancialTransactions() { Channel.PurgeFinancialTransactions(); }
        public void PurgeFinancialBudgets() { Channel.PurgeFinancialBudgets(); }
        public void PurgeSystemInfo() { Channel.PurgeSystemInfo(); }

        public double GetCurrentTaxRate(DateTime date, DOCountry country) { return Channel.GetCurrentTaxRate(date, country); }

        public List<DOImportExportRoutine> GetImportExportRoutines(ImportExportType routineType) { return Channel.GetImportExportRoutines(routineType); }

        public DOImportExportRoutine GetImportExportRoutineByID(int importExportRoutineID) { return Channel.GetImportExportRoutineByID(importExportRoutineID); }

        public DOImportExportRoutine CreateNewImportExportRoutine(ImportExportType routineType, ImportExportFileType fileType, int routineDataType, string name)
        {
            return Channel.CreateNewImportExportRoutine(routineType, fileType, routineDataType, name);
        }

        public void SaveImportExportRoutine(DOImportExportRoutine routine) { Channel.SaveImportExportRoutine(routine); }

        public void DeleteImportExportRoutine(DOImportExportRoutine routine) { Channel.DeleteImportExportRoutine(routine); }

        public List<DOLookupInternal> GetImportExportDataTypes(ImportExportType routineType) { return Channel.GetImportExportDataTypes(routineType); }

        public List<DOImportExportField> GetImportExportAvailableFields(ImportExportType routineType, int routineDataType)
        {
            return Channel.GetImportExportAvailableFields(routineType, routineDataType);
        }

        public List<DOImportExportParameter> GetImportExportAvailableParameters(int routineDataType, List<DOImportExportField> selectedFields)
        {
            return Channel.GetImportExportAvailableParameters(routineDataType, selectedFields);
        }

        public List<DOImportExportParameter> GetImportExportRoutineParameters(int importExportRoutineID) { return Channel.GetImportExportRoutineParameters(importExportRoutineID); }

        /// <summary>
        /// The whole file goes over as one MemoryStream in a single call, unlike the database
        /// restore, and Channel's returned text is passed back as it is.
        /// </summary>
        public string ImportData(DOImportExportRoutine routine, MemoryStream file) { return Channel.ImportData(routine, file); }

        public string ExportData(DOImportExportRoutine routine) { return Channel.ExportData(routine); }
    }
}
