using System.Collections.Generic;
using System.IO;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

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
    }
}
