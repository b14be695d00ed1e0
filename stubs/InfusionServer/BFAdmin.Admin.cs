// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        private string _defaultBackupFolder = string.Empty;

        public string GetDefaultBackupFolder()
        {
            return _defaultBackupFolder;
        }

        public void SetDefaultBackupFolder(string folder)
        {
            _defaultBackupFolder = folder ?? string.Empty;
        }

        public string DatabaseBackup()
        {
            string backupFile = string.Format("{0} {1:yyyyMMdd HHmm}.zip", GetCurrentDatabaseName(), DateTime.Now);
            // The file is written once the store is: a backup that fails leaves no file for a restore to offer.
            using (var data = new MemoryStream())
            {
                _server.Store.Save(data);
                File.WriteAllBytes(InBackupFolder(backupFile), data.ToArray());
            }
            return backupFile;
        }

        public long GetBackupFileLength(string backupFile)
        {
            return new FileInfo(InBackupFolder(backupFile)).Length;
        }

        public MemoryStream GetBackupFileFromStream(string backupFile, int length, long offset)
        {
            return GetFileFromStream(_defaultBackupFolder, backupFile, length, offset);
        }

        public List<string> GetBackupFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder)
                .Where(f => f.EndsWith(".zip") || f.EndsWith(".bak"))
                .Select(Path.GetFileName).OrderBy(f => f).ToList();
        }

        public string StartDatabaseRestoreFromStream(string extension)
        {
            string serverFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.Create(serverFilePath).Dispose();
            return serverFilePath;
        }

        public void DatabaseRestoreFromStream(MemoryStream stream, string serverFilePath)
        {
            ResourceManagementHelper.SaveFileFromStreamAppend(stream, Path.GetDirectoryName(serverFilePath), Path.GetFileName(serverFilePath));
        }

        public void DatabaseRestore(string backupFile)
        {
            using (var file = File.OpenRead(InBackupFolder(backupFile)))
                _server.Store.Load(file);
        }

        public List<DOAdminBackupSchedule> GetAdminBackupScheduleAll()
        {
            return _server.Store.Table<DOAdminBackupSchedule>().CopyAll();
        }

        public List<DOAdminBackupSchedule> GetAdminBackupSchedulesByUser()
        {
            return _server.Store.Table<DOAdminBackupSchedule>().Where(s => s.UserID == _server.CurrentUserID).CopyAll();
        }

        public DOAdminBackupSchedule AddAdminBackupSchedule(DOAdminBackupSchedule schedule)
        {
            var schedules = _server.Store.Table<DOAdminBackupSchedule>();
            int userID = schedule.IsSystem ? 0 : _server.CurrentUserID;
            if (schedules.Any(s => s.UserID == userID && s.IsSystem == schedule.IsSystem && s.ScheduleDateTime == schedule.ScheduleDateTime))
                return null;
            schedule.UserID = userID;
            schedule.AdminBackupScheduleID = schedules.Select(s => s.AdminBackupScheduleID).DefaultIfEmpty().Max() + 1;
            schedules.Add(schedule);
            return schedule;
        }

        public bool DeleteAdminBackupSchedule(DOAdminBackupSchedule schedule, bool isSystem)
        {
            return _server.Store.Table<DOAdminBackupSchedule>()
                .RemoveAll(s => s.AdminBackupScheduleID == schedule.AdminBackupScheduleID && s.IsSystem == isSystem) > 0;
        }

        public int GetCurrentAuditNum(AuditNumType auditNumType)
        {
            var row = _server.Store.Table<DOAuditNum>().FirstOrDefault(n => n.AuditNumType == auditNumType);
            return row == null ? 0 : row.AuditNum;
        }

        public void UpdateAuditNum(AuditNumType auditNumType, int auditNum, bool allowReduction)
        {
            var numbers = _server.Store.Table<DOAuditNum>();
            var row = numbers.FirstOrDefault(n => n.AuditNumType == auditNumType);
            if (row == null)
                numbers.Add(row = new DOAuditNum { AuditNumType = auditNumType });
            if (auditNum < row.AuditNum && !allowReduction)
                ((IBFAudit)_server.GetService(typeof(IBFAudit))).LogEvent(EventLogEntryTypeInfusion.Warning, EventCategory.Admin, "Auto Number Reduced",
                    string.Format("The {0} number was reduced from {1} to {2}.", auditNumType, row.AuditNum, auditNum));
            row.AuditNum = auditNum;
        }

        // A purge empties the tables of the data objects its name says.
        public void PurgeStaffMember()
        {
            _server.Store.Purge("DOStaffMember", "DOStaffEmergencyContact", "DOStaffMemberBudget");
        }

        public bool PurgeFixedAssetAll()
        {
            _server.Store.Purge("DOFixedAsset", "DOFixedAssetTransaction", "DOAssetDepreciation", "DOFixedAssetBookValue", "DOFixedAssetSaleValue");
            return true;
        }

        public bool PurgeFixedAssetValues()
        {
            _server.Store.Purge("DOFixedAssetTransaction", "DOAssetDepreciation", "DOFixedAssetBookValue", "DOFixedAssetSaleValue");
            return true;
        }

        public void PurgeCashbookBankRec()
        {
            _server.Store.Purge("DOFinBankStatementImport", "DOFinBankStatementTran");
        }

        public void PurgeCashbookImportRules()
        {
            _server.Store.Purge("DOFinBankStatementImportRule");
        }

        public void PurgeCashbookSavedTrans()
        {
            _server.Store.Purge("DOFinPaymentReceipt", "DOFinPaymentReceiptPayee");
        }

        /// <summary>Removes the tax groups and rates the company added; the system ones stay.</summary>
        public void PurgeCashbookTax()
        {
            _server.Store.Table<DOFinTaxGroup>().RemoveAll(g => !g.IsSystem);
            _server.Store.Table<DOFinTaxRate>().RemoveAll(r => !r.IsSystem);
        }

        public void PurgeFinancialTransactions()
        {
            _server.Store.Purge("DOFinJournal", "DOFinJournalBatch");
        }

        public void PurgeFinancialBudgets()
        {
            _server.Store.Purge("DOFinAccountBudget");
        }

        /// <summary>The system's own records: the event log (audit trail) and the change log.</summary>
        public void PurgeSystemInfo()
        {
            _server.Store.Purge("DOEventLog", "DOAuditChange");
        }

        /// <summary>A file name in the default backup folder (a full path stays as it is).</summary>
        private string InBackupFolder(string backupFile)
        {
            return Path.Combine(_defaultBackupFolder, backupFile);
        }
    }
}
