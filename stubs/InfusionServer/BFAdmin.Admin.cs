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
using Infusion.DataObjects.Products;
using Infusion.DataObjects.ImportExport;
using System.Text;
using System.Reflection;
using System.Globalization;
using Infusion.DataObjects.Transient;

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

        /// <summary>The latest rate of the company's tax region that took effect by the day (0 when none has).</summary>
        public double GetCurrentTaxRate(DateTime date, DOCountry country)
        {
            int region = _server.Store.Table<DOApplicationSettingContext>().Single().Financials_TaxRegion;
            DOFinTaxRate rate = _server.Store.Table<DOFinTaxRate>()
                .Where(r => !r.IsDeleted && r.TaxRegionID == region && r.EffectiveDate <= date)
                .OrderByDescending(r => r.EffectiveDate).FirstOrDefault();
            return rate == null ? 0 : rate.Rate;
        }

        private List<DOImportExportRoutine> Routines
        {
            get { return _server.Store.Table<DOImportExportRoutine>(); }
        }

        public List<DOImportExportRoutine> GetImportExportRoutines(ImportExportType routineType)
        {
            return Routines.Where(r => r.RoutineType == routineType).Select(WithFields).ToList();
        }

        public DOImportExportRoutine GetImportExportRoutineByID(int importExportRoutineID)
        {
            DOImportExportRoutine routine = Routines.FirstOrDefault(r => r.ImportExportRoutineID == importExportRoutineID);
            return routine == null ? null : WithFields(routine);
        }

        /// <summary>A copy of the routine whose fields carry their definitions.</summary>
        private DOImportExportRoutine WithFields(DOImportExportRoutine routine)
        {
            DOImportExportRoutine copy = routine.DeepClone();
            var fields = _server.Store.Table<DOImportExportField>();
            foreach (DOImportExportRoutineField field in copy.ActualFields ?? new List<DOImportExportRoutineField>())
                field.ImportExportField = fields.First(f => f.ImportExportFieldID == field.ImportExportFieldID).DeepClone();
            return copy;
        }

        public DOImportExportRoutine CreateNewImportExportRoutine(ImportExportType routineType, ImportExportFileType fileType, int routineDataType, string name)
        {
            return new DOImportExportRoutine
            {
                RoutineType = routineType, RoutineFileType = fileType, RoutineDataType = routineDataType, Name = name,
                ActualFields = new List<DOImportExportRoutineField>(), ActualParameters = new List<DOImportExportParameter>()
            };
        }

        public void SaveImportExportRoutine(DOImportExportRoutine routine)
        {
            DOImportExportRoutine saved = routine.DeepClone();
            saved.AvailableFields = null;
            Routines.Save(saved, r => r.ImportExportRoutineID, (r, id) => r.ImportExportRoutineID = id);
            routine.ImportExportRoutineID = saved.ImportExportRoutineID;
            foreach (DOImportExportRoutineField field in saved.ActualFields ?? new List<DOImportExportRoutineField>())
                field.ImportExportRoutineID = saved.ImportExportRoutineID;
        }

        public void DeleteImportExportRoutine(DOImportExportRoutine routine)
        {
            Routines.RemoveAll(r => r.ImportExportRoutineID == routine.ImportExportRoutineID);
            _server.Store.Table<DOImportExportMapping>().RemoveAll(m => m.ImportExportRoutineID == routine.ImportExportRoutineID);
        }

        public List<DOLookupInternal> GetImportExportDataTypes(ImportExportType routineType)
        {
            return _server.ImportExportDataTypes.Where(t => t.Key == routineType).Select(t => Records.Copy(t.Value)).ToList();
        }

        public List<DOImportExportField> GetImportExportAvailableFields(ImportExportType routineType, int routineDataType)
        {
            return _server.Store.Table<DOImportExportField>().Where(f => f.RoutineDataTypeID == routineDataType).Select(f => f.DeepClone()).ToList();
        }

        public List<DOImportExportParameter> GetImportExportAvailableParameters(int routineDataType, List<DOImportExportField> selectedFields)
        {
            return _server.Store.Table<DOImportExportParameter>().Where(p => p.RoutineDataTypeID == routineDataType).CopyAll();
        }

        public List<DOImportExportParameter> GetImportExportRoutineParameters(int importExportRoutineID)
        {
            DOImportExportRoutine routine = GetImportExportRoutineByID(importExportRoutineID);
            return routine == null || routine.ActualParameters == null ? new List<DOImportExportParameter>() : routine.ActualParameters;
        }

        /// <summary>
        /// Imports each line of the file as a record: it updates the record of its code (a GL account's account code),
        /// or adds one started as the screens start it; a line with a value that does not fit its field or a required
        /// field left empty is not imported, and is named.
        /// </summary>
        public string ImportData(DOImportExportRoutine routine, MemoryStream file)
        {
            List<DOImportExportField> fields = RoutineFields(routine);
            string[] lines = Encoding.UTF8.GetString(file.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            bool products = routine.RoutineDataType == (int)ImportRoutineDataTypes.Products;
            int codeField = fields.FindIndex(f => f.ObjectPropertyName == (products ? "ProductCode" : "AccountCode"));
            int imported = 0;
            var rejected = new List<string>();
            for (int lineNumber = routine.HasColumnHeaders ? 2 : 1; lineNumber <= lines.Length; lineNumber++)
            {
                if (string.IsNullOrWhiteSpace(lines[lineNumber - 1]))
                    continue;
                string[] values = lines[lineNumber - 1].Split(',');
                object record = StartRecord(products, codeField >= 0 && codeField < values.Length ? values[codeField].Trim() : string.Empty);
                string fault = null;
                for (int i = 0; i < fields.Count && fault == null; i++)
                {
                    string value = i < values.Length ? values[i].Trim() : string.Empty;
                    PropertyInfo property = record.GetType().GetProperty(fields[i].ObjectPropertyName);
                    if (value.Length == 0)
                        fault = fields[i].IsRequired ? fields[i].FieldDisplayName + " is required." : null;
                    else if (property != null)
                        fault = SetValue(record, property, value, fields[i]);
                }
                if (fault != null)
                {
                    rejected.Add(string.Format("Line {0} was not imported: {1}", lineNumber, fault));
                    continue;
                }
                if (record is DOProduct)
                    _server.Store.Table<DOProduct>().Save((DOProduct)record, p => p.ProductID, (p, id) => p.ProductID = id);
                else
                    _server.Store.Table<DOFinAccountGL>().Save((DOFinAccountGL)record, a => a.AccountID, (a, id) => a.AccountID = id);
                imported++;
            }
            rejected.Insert(0, string.Format("{0} record(s) imported.", imported));
            return string.Join(Environment.NewLine, rejected);
        }

        /// <summary>Sets the field's value on the record; names the fault when the value does not fit.</summary>
        private string SetValue(object record, PropertyInfo property, string value, DOImportExportField field)
        {
            try
            {
                property.SetValue(record, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
            catch (FormatException)
            {
                return string.Format("'{0}' is not a valid {1}.", value, field.FieldDisplayName);
            }
            catch (OverflowException)
            {
                return string.Format("'{0}' is not a valid {1}.", value, field.FieldDisplayName);
            }
            return null;
        }

        public string ExportData(DOImportExportRoutine routine)
        {
            List<string> properties = RoutineProperties(routine);
            IEnumerable<object> records = routine.RoutineDataType == (int)ImportRoutineDataTypes.Products
                ? _server.Store.Table<DOProduct>().Cast<object>()
                : _server.Store.Table<DOFinAccountGL>().Cast<object>();
            if (!records.Any())
                return null;
            var csv = new StringBuilder();
            if (routine.HasColumnHeaders)
                csv.AppendLine(string.Join(",", properties));
            foreach (object record in records)
                csv.AppendLine(string.Join(",", properties.Select(p => record.GetType().GetProperty(p))
                    .Select(p => p == null ? string.Empty : Convert.ToString(p.GetValue(record, null), CultureInfo.InvariantCulture))));
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, csv.ToString());
            return fileName;
        }

        /// <summary>The record properties of the routine's fields, in its order.</summary>
        private List<string> RoutineProperties(DOImportExportRoutine routine)
        {
            return RoutineFields(routine).Select(f => f.ObjectPropertyName).ToList();
        }

        /// <summary>The definitions of the routine's fields, in its order.</summary>
        private List<DOImportExportField> RoutineFields(DOImportExportRoutine routine)
        {
            var fields = _server.Store.Table<DOImportExportField>();
            return (routine.ActualFields ?? new List<DOImportExportRoutineField>())
                .Select(f => fields.First(d => d.ImportExportFieldID == f.ImportExportFieldID)).ToList();
        }

        /// <summary>A copy of the stored record of the code, or a new one (a product as CreateProduct starts it).</summary>
        private object StartRecord(bool products, string code)
        {
            var product = (IBFProduct)_server.GetService(typeof(IBFProduct));
            if (products)
                return product.GetProductByProductCode(code) ?? product.CreateProduct(true);
            return Records.Copy(_server.Store.Table<DOFinAccountGL>().FirstOrDefault(a => string.Equals(a.AccountCode, code, StringComparison.OrdinalIgnoreCase)))
                ?? new DOFinAccountGL();
        }
    }
}
