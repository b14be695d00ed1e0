// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;
using System.Globalization;
using System.Text;
using Infusion.DataObjects.Staff;
using System.Collections.ObjectModel;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
        /// <summary>The depreciation method (DOAssetDepreciation.DepreciationType) that takes the same share of the purchase value each month; any other takes it of the book value.</summary>
        private const int StraightLine = 1;

        private List<DOFixedAsset> Assets
        {
            get { return _server.Store.Table<DOFixedAsset>(); }
        }

        private List<DOFixedAssetType> Types
        {
            get { return _server.Store.Table<DOFixedAssetType>(); }
        }

        private List<DOFixedAssetLocation> Locations
        {
            get { return _server.Store.Table<DOFixedAssetLocation>(); }
        }

        private IEnumerable<DOLookupExternal> Depreciations
        {
            get { return _server.Store.Table<DOLookupExternal>().Where(l => l.Collection == LookupExternal.Depreciation); }
        }

        public List<DOLookupExternal> GetDepreciations()
        {
            return Depreciations.Select(Copy).ToList();
        }

        public bool CheckDepreciationNameUnique(string description)
        {
            return !Depreciations.Any(d => SameText(d.Description, description));
        }

        public void SaveDepreciation(DOLookupExternal depreciation, bool removeTransactions)
        {
            var lookups = _server.Store.Table<DOLookupExternal>();
            lookups.RemoveAll(l => l.Collection == LookupExternal.Depreciation && l.LookupID == depreciation.LookupID);
            lookups.Add(Copy(depreciation));
            foreach (DOAssetDepreciation assetDep in Assets.SelectMany(a => a.AssetDepreciations).Where(d => d.Depreciation.LookupID == depreciation.LookupID))
            {
                assetDep.Depreciation = Copy(depreciation);
                if (removeTransactions)
                {
                    assetDep.CurrentBookValue += assetDep.AccumulatedDepreciation + assetDep.CurrentYearDepreciation;
                    assetDep.AccumulatedDepreciation = assetDep.CurrentYearDepreciation = 0;
                    assetDep.DepLastProcessed = GlobalConstants.MinimumDate;
                }
            }
        }

        public List<DOFixedAssetType> GetFixedAssetTypesFull(bool includeBlank)
        {
            List<DOFixedAssetType> types = Types.Select(Copy).ToList();
            foreach (DOFixedAssetType type in types)
            {
                type.ParentType = types.FirstOrDefault(t => t.FixedAssetTypeID == type.ParentID && type.ParentID != 0);
                type.Children = types.Where(t => t.ParentID == type.FixedAssetTypeID).ToList();
            }
            return WithBlank(types, includeBlank);
        }

        public List<DOFixedAssetLocation> GetFixedAssetLocations(bool includeBlank)
        {
            return WithBlank(Locations.Select(Copy).ToList(), includeBlank);
        }

        public List<DOFixedAssetLocation> GetFixedAssetLocationsFull(bool includeBlank)
        {
            List<DOFixedAssetLocation> locations = Locations.Select(Copy).ToList();
            foreach (DOFixedAssetLocation location in locations)
                location.Children = locations.Where(l => l.ParentID == location.FixedAssetLocationID).ToList();
            return WithBlank(locations, includeBlank);
        }

        public bool IsFixedAssetTypeDescriptionUnique(string description, int fixedAssetTypeID)
        {
            return !Types.Any(t => t.FixedAssetTypeID != fixedAssetTypeID && SameText(t.Description, description));
        }

        public bool IsFixedAssetLocationDescriptionUnique(string description, int fixedAssetLocationID)
        {
            return !Locations.Any(l => l.FixedAssetLocationID != fixedAssetLocationID && SameText(l.Description, description));
        }

        public List<DOFixedAssetTypeLoc> GetFixedAssetTypeLocations(int fixedAssetTypeID)
        {
            var saved = _server.Store.Table<DOFixedAssetTypeLoc>();
            return Locations.Select(location =>
            {
                DOFixedAssetTypeLoc typeLocation = saved.FirstOrDefault(t => t.FixedAssetTypeID == fixedAssetTypeID && t.FixedAssetLocationID == location.FixedAssetLocationID);
                typeLocation = typeLocation == null
                    ? new DOFixedAssetTypeLoc { FixedAssetTypeID = fixedAssetTypeID, FixedAssetLocationID = location.FixedAssetLocationID }
                    : Copy(typeLocation);
                typeLocation.Description = location.Description;
                return typeLocation;
            }).ToList();
        }

        public DOFixedAssetTypeLoc SaveFixedAssetTypeLocation(DOFixedAssetTypeLoc typeLocation)
        {
            var saved = _server.Store.Table<DOFixedAssetTypeLoc>();
            saved.RemoveAll(t => t.FixedAssetTypeID == typeLocation.FixedAssetTypeID && t.FixedAssetLocationID == typeLocation.FixedAssetLocationID);
            saved.Add(Copy(typeLocation));
            return Copy(typeLocation);
        }

        public DOFixedAsset GetFixedAssetByAssetCode(string assetCode)
        {
            DOFixedAsset asset = Assets.FirstOrDefault(a => SameText(a.AssetCode, assetCode));
            return asset == null ? null : Copy(asset);
        }

        public List<DOFixedAsset> GetFixedAssets(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID)
        {
            return Matching(departmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID).Select(Copy).ToList();
        }

        public void SwapDepartments(int sourceDepartmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID, int destinationDepartmentID)
        {
            foreach (DOFixedAsset asset in Matching(sourceDepartmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID).ToList())
                asset.DepartmentID = destinationDepartmentID;
        }

        public void IncreaseAssetValue(int assetID, double value, DateTime date, string note, string assetCode)
        {
            DOFixedAsset asset = Asset(assetID);
            Record(asset, DepreciationIDs(asset), AssetTransactionType.Addition, date, value, string.IsNullOrWhiteSpace(note) ? "Increase in value" : note, t => t.AssetGLID, t => t.AdjustGLID);
            asset.PurchaseValue += value;
            foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations)
                assetDep.CurrentBookValue += value;
        }

        public void ProcessDepreciation(DateTime processTo)
        {
            DateTime lastMonth = processTo.LastOfMonth();
            foreach (DOFixedAsset asset in Assets.Where(a => a.SoldDate <= GlobalConstants.MinimumDate && a.PurchaseDate <= lastMonth))
            {
                foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations.Where(d => d.Depreciation.IsActive))
                {
                    DateTime month = assetDep.DepLastProcessed > GlobalConstants.MinimumDate
                        ? assetDep.DepLastProcessed.AddDays(1).LastOfMonth()
                        : asset.PurchaseDate.LastOfMonth();
                    for (; month <= lastMonth; month = month.AddDays(1).LastOfMonth())
                    {
                        double basis = assetDep.DepreciationType == StraightLine ? asset.PurchaseValue : assetDep.CurrentBookValue;
                        double amount = Math.Min(Math.Round(basis * assetDep.DepreciationRate / 12, 2), assetDep.CurrentBookValue);
                        if (amount != 0)
                            Record(asset, new[] { assetDep.Depreciation.LookupID }, AssetTransactionType.Depreciation, month, amount, CurrentYearDepreciation,
                                assetDep.Depreciation.IsSystem ? t => t.ExpenseDepGLID : (Func<DOFixedAssetGLCode, string>)null, t => t.AccumDepGLID);
                        assetDep.CurrentYearDepreciation += amount;
                        assetDep.CurrentBookValue -= amount;
                        assetDep.DepLastProcessed = month;
                    }
                }
            }
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().FirstOrDefault();
            if (settings != null && settings.FixedAsset_DepreciationLastProcessed < lastMonth)
                settings.FixedAsset_DepreciationLastProcessed = lastMonth;
        }

        public DOFixedAssetSaleValue CreateFixedAssetSaleValue()
        {
            return new DOFixedAssetSaleValue();
        }

        /// <summary>The sale against the book value of the system's (accounting) depreciation group.</summary>
        public DOFixedAssetSaleValue CalculateSaleValue(int assetID, double saleValue, DateTime saleDate)
        {
            DOFixedAsset asset = Asset(assetID);
            DOAssetDepreciation accounting = asset.AssetDepreciations.FirstOrDefault(d => d.Depreciation.IsSystem);
            double bookValue = accounting == null ? asset.PurchaseValue : accounting.CurrentBookValue;
            return new DOFixedAssetSaleValue { SaleDate = saleDate, SaleValue = saleValue, BookValue = bookValue, IsLossOnSale = saleValue < bookValue };
        }

        /// <summary>A sale needs the gain and loss codes of the asset's type, and an account of the chart for each code it posts to.</summary>
        public bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset)
        {
            if (TypeCode(asset.AssetTypeID, t => t.GainGLID) == null || TypeCode(asset.AssetTypeID, t => t.LossGLID) == null)
                return Refuse(suppressExceptions, "Please ensure the Gain and Loss on Sale accounts of this Asset's type have been set up.");
            return HasAccounts(suppressExceptions, asset, t => t.AdjustGLID, t => t.AccumDepGLID, t => t.AssetGLID, t => t.GainGLID, t => t.LossGLID);
        }

        /// <summary>A posting needs an account of the chart for each code it posts to.</summary>
        private bool HasAccounts(bool suppressExceptions, DOFixedAsset asset, params Func<DOFixedAssetGLCode, string>[] codes)
        {
            if (codes.Any(code => AccountOfCode(asset.AssetTypeID, code) == null))
                return Refuse(suppressExceptions, "Please ensure the Asset, Accumulated Depreciation and Adjustment accounts of this Asset's type have been set up.");
            return true;
        }

        /// <summary>
        /// Records the sale on the asset's depreciations and journals it by the type's GL codes: the proceeds on the adjustment
        /// account, the accumulated depreciation (cost less the accounting book value) off its account, the cost off the asset
        /// account, and the gain or loss on sale.
        /// </summary>
        public void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note)
        {
            DOFixedAsset asset = Asset(assetID);
            double bookValue = CalculateSaleValue(assetID, saleValue.SaleValue, saleValue.SaleDate).BookValue;
            double gain = Math.Round(saleValue.SaleValue - bookValue, 2);
            asset.SoldDate = saleValue.SaleDate;
            string detail = string.Format("Sold for {0:0.00}, book value {1:0.00}: {2} {3:0.00}{4}", saleValue.SaleValue, bookValue,
                gain < 0 ? "loss on sale" : "gain on sale", Math.Abs(gain), string.IsNullOrWhiteSpace(note) ? string.Empty : " - " + note);
            long auditNum = Record(asset, DepreciationIDs(asset), AssetTransactionType.Sale, saleValue.SaleDate, saleValue.SaleValue, detail, null, null);
            Action<Func<DOFixedAssetGLCode, string>, double> journal = (code, amount) => Journal(AccountOfCode(asset.AssetTypeID, code), saleValue.SaleDate, amount, auditNum);
            journal(t => t.AdjustGLID, saleValue.SaleValue);
            journal(t => t.AccumDepGLID, Math.Round(asset.PurchaseValue - bookValue, 2));
            journal(t => t.AssetGLID, -asset.PurchaseValue);
            journal(gain < 0 ? t => t.LossGLID : (Func<DOFixedAssetGLCode, string>)(t => t.GainGLID), -gain);
        }

        public bool ValidateAdjustFixedAsset(DOFixedAssetGLCode glCodes, bool suppressExceptions, DOFixedAsset asset)
        {
            string adjustGLID = glCodes != null ? glCodes.AdjustGLID : TypeCode(asset.AssetTypeID, t => t.AdjustGLID);
            if (!string.IsNullOrWhiteSpace(adjustGLID))
                return true;
            return Refuse(suppressExceptions, "Please ensure the Fixed Asset Adjustment Account has been set up.");
        }

        public void AdjustFixedAssetValue(DOFixedAsset asset)
        {
            DOFixedAsset saved = Asset(asset.AssetID);
            double difference = Math.Round(asset.PurchaseValue - saved.PurchaseValue, 2);
            if (difference != 0)
                Record(saved, DepreciationIDs(asset), AssetTransactionType.Revaluation, DateTime.Today, difference, "Adjustment", t => t.AssetGLID, t => t.AdjustGLID);
            saved.PurchaseValue = asset.PurchaseValue;
            saved.AssetDepreciations = asset.AssetDepreciations.Select(Copy).ToList();
            foreach (DOAssetDepreciation assetDep in saved.AssetDepreciations)
                assetDep.CurrentBookValue = saved.PurchaseValue - assetDep.AccumulatedDepreciation - assetDep.CurrentYearDepreciation;
        }

        public DOFixedAssetBookValue CalculateBookValue(int assetID, int depreciationID)
        {
            DOFixedAsset asset = Asset(assetID);
            DOAssetDepreciation assetDep = asset.AssetDepreciations.First(d => d.Depreciation.LookupID == depreciationID);
            return new DOFixedAssetBookValue { OriginalPurchaseValue = asset.PurchaseValue, AccumDep = assetDep.AccumulatedDepreciation };
        }

        private DOFixedAsset Asset(int assetID)
        {
            return Assets.Single(a => a.AssetID == assetID);
        }

        private IEnumerable<DOFixedAsset> Matching(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID)
        {
            return Assets.Where(a => (departmentID == 0 || a.DepartmentID == departmentID)
                                     && string.Compare(a.AssetCode, assetCodeFrom ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0
                                     && (string.IsNullOrEmpty(assetCodeTo) || string.Compare(a.AssetCode, assetCodeTo, StringComparison.OrdinalIgnoreCase) <= 0)
                                     && (fixedAssetTypeID == 0 || a.AssetTypeID == fixedAssetTypeID)
                                     && (fixedAssetLocationID == 0 || a.AssetLocationID == fixedAssetLocationID))
                .OrderBy(a => a.AssetCode);
        }

        /// <summary>The GL code of the asset type, or of the nearest parent type that has it; null when none has.</summary>
        private string TypeCode(int fixedAssetTypeID, Func<DOFixedAssetType, string> code)
        {
            for (DOFixedAssetType type = Types.FirstOrDefault(t => t.FixedAssetTypeID == fixedAssetTypeID);
                 type != null;
                 type = type.ParentID == 0 ? null : Types.FirstOrDefault(t => t.FixedAssetTypeID == type.ParentID))
            {
                if (!string.IsNullOrWhiteSpace(code(type)))
                    return code(type);
            }
            return null;
        }

        private static bool Refuse(bool suppressExceptions, string message)
        {
            if (suppressExceptions)
                return false;
            throw new ValidationException(message);
        }

        private static List<T> WithBlank<T>(List<T> items, bool includeBlank) where T : new()
        {
            if (includeBlank)
                items.Insert(0, new T());
            return items;
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>What the client gets, or what the store keeps, is a copy, as it would be over the wire.</summary>
        private static T Copy<T>(T item)
        {
            var serializer = new DataContractSerializer(item.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, item);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private List<DOFixedAssetTransaction> Transactions
        {
            get { return _server.Store.Table<DOFixedAssetTransaction>(); }
        }

        public List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold)
        {
            return (from a in Assets
                    where includeSold || a.SoldDate <= GlobalConstants.MinimumDate
                    let location = Locations.FirstOrDefault(l => l.FixedAssetLocationID == a.AssetLocationID)
                    orderby a.AssetCode
                    select new DOFixedAssetResult
                    {
                        AssetID = a.AssetID, AssetCode = a.AssetCode, Description = a.Description, Barcode = a.Barcode, SoldDate = a.SoldDate,
                        AssetLocation = location == null ? string.Empty : location.Description
                    }).ToList();
        }

        public void DeleteFixedAsset(int assetID)
        {
            Assets.Remove(Asset(assetID));
        }

        public void ReverseAssetSale(int assetID)
        {
            Asset(assetID).SoldDate = GlobalConstants.MinimumDate;
            Remove(Transactions.Where(t => t.AssetID == assetID && t.TransactionType == AssetTransactionType.Sale).ToArray());
        }

        public bool IsAssetCodeUnique(string assetCode)
        {
            return !Assets.Any(a => SameText(a.AssetCode, assetCode));
        }

        public void SaveFixedAsset(DOFixedAsset asset, bool recalculateDepreciation)
        {
            DOFixedAsset saved = Copy(asset);
            if (recalculateDepreciation)
            {
                foreach (DOAssetDepreciation assetDep in saved.AssetDepreciations ?? new List<DOAssetDepreciation>())
                    assetDep.CurrentBookValue = saved.PurchaseValue - assetDep.AccumulatedDepreciation - assetDep.CurrentYearDepreciation;
            }
            ChangeLog.Record(_server.Store, saved);
            Assets.Save(saved, a => a.AssetID, (a, id) => a.AssetID = id);
            asset.AssetID = saved.AssetID;
        }

        public List<DOFixedAssetGroup> GetFixedAssetGroups()
        {
            return _server.Store.Table<DOFixedAssetGroup>().Select(Copy).ToList();
        }

        public DOFixedAssetType CreateFixedAssetType()
        {
            return new DOFixedAssetType { Description = string.Empty, AssetTypeDepreciations = new List<DOFixedAssetTypeDepreciation>() };
        }

        public DOFixedAssetType GetFixedAssetTypeByID(int fixedAssetTypeID)
        {
            return GetFixedAssetTypesFull(false).FirstOrDefault(t => t.FixedAssetTypeID == fixedAssetTypeID);
        }

        public DOFixedAssetType SaveFixedAssetType(DOFixedAssetType type, bool isChild)
        {
            return Copy(Types.Save(Copy(type), t => t.FixedAssetTypeID, (t, id) => t.FixedAssetTypeID = id));
        }

        public void SaveFixedAssetTypes(List<DOFixedAssetType> types)
        {
            foreach (DOFixedAssetType type in types)
                SaveFixedAssetType(type, type.ParentID != 0);
        }

        public void PurgeFixedAssetType(DOFixedAssetType type)
        {
            if (Assets.Any(a => a.AssetTypeID == type.FixedAssetTypeID))
                throw new ValidationException("The Asset Type '" + type.Description + "' is in use by assets and cannot be deleted.");
            Types.RemoveAll(t => t.FixedAssetTypeID == type.FixedAssetTypeID);
        }

        public DOFixedAssetLocation CreateFixedAssetLocation()
        {
            return new DOFixedAssetLocation { Description = string.Empty };
        }

        public DOFixedAssetLocation SaveFixedAssetLocation(DOFixedAssetLocation location)
        {
            return Copy(Locations.Save(Copy(location), l => l.FixedAssetLocationID, (l, id) => l.FixedAssetLocationID = id));
        }

        public void SaveFixedAssetLocations(List<DOFixedAssetLocation> locations)
        {
            foreach (DOFixedAssetLocation location in locations)
                SaveFixedAssetLocation(location);
        }

        public void PurgeFixedAssetLocation(DOFixedAssetLocation location)
        {
            if (Assets.Any(a => a.AssetLocationID == location.FixedAssetLocationID))
                throw new ValidationException("The Asset Location '" + location.Description + "' is in use by assets and cannot be deleted.");
            Locations.RemoveAll(l => l.FixedAssetLocationID == location.FixedAssetLocationID);
        }

        public List<DOFixedAssetTransaction> GetFixedAssetTransactions(int assetID, int depreciationID, DateTime from, DateTime to)
        {
            return Transactions.Where(t => t.AssetID == assetID && t.DepreciationID == depreciationID && t.CreatedDate.Date >= from.Date && t.CreatedDate.Date <= to.Date)
                .OrderBy(t => t.CreatedDate).Select(Copy).ToList();
        }

        public List<DOFixedAssetJournalExport> GetJournalExports()
        {
            return _server.Store.Table<DOFixedAssetJournalExport>().Select(Copy).ToList();
        }

        public string ExportJournals(JournalExportTypes exportType, int journalExportID)
        {
            if (journalExportID == 0)
            {
                if (!Transactions.Any(t => t.JournalExportID == 0))
                    return null;
                var export = _server.Store.Table<DOFixedAssetJournalExport>()
                    .Save(new DOFixedAssetJournalExport { ExportDate = DateTime.Today }, e => e.JournalExportID, (e, id) => e.JournalExportID = id);
                journalExportID = export.JournalExportID;
                foreach (DOFixedAssetTransaction transaction in Transactions.Where(t => t.JournalExportID == 0))
                    transaction.JournalExportID = journalExportID;
            }
            var csv = new StringBuilder();
            foreach (DOFixedAssetTransaction transaction in Transactions.Where(t => t.JournalExportID == journalExportID))
                csv.AppendLine(string.Join(",", transaction.CreatedDate.ToString("d", CultureInfo.InvariantCulture), transaction.AssetID, transaction.TransactionType, transaction.Detail));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, csv.ToString());
            return file;
        }

        private List<DOFixedAssetReconciliation> Reconciliations
        {
            get { return _server.Store.Table<DOFixedAssetReconciliation>(); }
        }

        private List<DOFixedAssetRecUser> RecUsers
        {
            get { return _server.Store.Table<DOFixedAssetRecUser>(); }
        }

        private List<DOFixedAssetRecAsset> RecAssets
        {
            get { return _server.Store.Table<DOFixedAssetRecAsset>(); }
        }

        public DOFixedAssetReconciliation GetCurrentReconciliation()
        {
            DOFixedAssetReconciliation current = Reconciliations.FirstOrDefault(r => !r.IsCommitted);
            return current == null ? null : Copy(current);
        }

        public DOFixedAssetReconciliation CreateFixedAssetReconciliation(bool isSingleUser)
        {
            return new DOFixedAssetReconciliation { IsSingleUser = isSingleUser, CreatedBy = _server.CurrentUserID };
        }

        public DOFixedAssetReconciliation SaveReconciliation(DOFixedAssetReconciliation reconciliation)
        {
            return Copy(Reconciliations.Save(Copy(reconciliation), r => r.FixedAssetReconciliationID, (r, id) => r.FixedAssetReconciliationID = id));
        }

        public DOFixedAssetRecUser ReconciliationEnrolUser(DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation, DOStaffMember staffMember, bool validate)
        {
            var recUser = new DOFixedAssetRecUser
            {
                FixedAssetReconciliationID = reconciliation.FixedAssetReconciliationID, StaffMemberID = staffMember.StaffMemberID, FixedAssetLocation = Copy(location)
            };
            return SaveReconciliationUser(recUser);
        }

        public List<DOFixedAssetRecUser> GetEnrolledRecUsers(DOFixedAssetReconciliation reconciliation)
        {
            return RecUsers.Where(u => u.FixedAssetReconciliationID == reconciliation.FixedAssetReconciliationID).Select(Copy).ToList();
        }

        public List<DOFixedAssetLocation> GetRecNonFinalisedLocations(DOFixedAssetReconciliation reconciliation, bool includeBlank)
        {
            var counted = GetEnrolledRecUsers(reconciliation).Select(u => u.FixedAssetLocation.FixedAssetLocationID).ToList();
            return WithBlank(Locations.Where(l => !counted.Contains(l.FixedAssetLocationID)).Select(Copy).ToList(), includeBlank);
        }

        public List<DOFixedAssetRecAsset> GetRecAssets(DOFixedAssetReconciliation reconciliation, DOFixedAssetLocation location)
        {
            return Assets.Where(a => a.AssetLocationID == location.FixedAssetLocationID && a.SoldDate <= GlobalConstants.MinimumDate)
                .Select(a => RecAssets.FirstOrDefault(r => r.FixedAssetReconciliationID == reconciliation.FixedAssetReconciliationID && r.FixedAsset.AssetID == a.AssetID)
                             ?? new DOFixedAssetRecAsset { FixedAssetReconciliationID = reconciliation.FixedAssetReconciliationID, FixedAsset = a })
                .Select(Copy).ToList();
        }

        public DOFixedAssetRecUser SaveReconciliationUser(DOFixedAssetRecUser recUser)
        {
            return Copy(RecUsers.Save(Copy(recUser), u => u.FixedAssetRecUserID, (u, id) => u.FixedAssetRecUserID = id));
        }

        public void SaveReconciliationAssets(List<DOFixedAssetRecAsset> recAssets)
        {
            foreach (DOFixedAssetRecAsset recAsset in recAssets)
                RecAssets.Save(Copy(recAsset), r => r.FixedAssetRecAssetID, (r, id) => r.FixedAssetRecAssetID = id);
        }

        public List<DOFixedAsset> GetMissingAssetsForRec(DOFixedAssetReconciliation reconciliation)
        {
            var counted = RecAssets.Where(r => r.FixedAssetReconciliationID == reconciliation.FixedAssetReconciliationID && r.IsCounted)
                .Select(r => r.FixedAsset.AssetID).ToList();
            return Assets.Where(a => a.SoldDate <= GlobalConstants.MinimumDate && !counted.Contains(a.AssetID)).Select(Copy).ToList();
        }

        public void ReconciliationCommit(DOFixedAssetReconciliation reconciliation, List<DOFixedAsset> missingAssets)
        {
            Reconciliations.Single(r => r.FixedAssetReconciliationID == reconciliation.FixedAssetReconciliationID).IsCommitted = true;
        }

        public void ReconciliationRemoveUser(DOFixedAssetRecUser recUser)
        {
            RecUsers.RemoveAll(u => u.FixedAssetRecUserID == recUser.FixedAssetRecUserID);
        }

        public void ReconciliationCancel(DOFixedAssetReconciliation reconciliation, DOFixedAssetRecUser recUser)
        {
            int id = reconciliation.FixedAssetReconciliationID;
            Reconciliations.RemoveAll(r => r.FixedAssetReconciliationID == id);
            RecUsers.RemoveAll(u => u.FixedAssetReconciliationID == id);
            RecAssets.RemoveAll(r => r.FixedAssetReconciliationID == id);
        }

        public DOFixedAssetRecAsset TransferRecAssetToLoc(string assetCode, DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation)
        {
            DOFixedAsset asset = Assets.Single(a => SameText(a.AssetCode, assetCode));
            asset.AssetLocationID = location.FixedAssetLocationID;
            var recAsset = new DOFixedAssetRecAsset { FixedAssetReconciliationID = reconciliation.FixedAssetReconciliationID, FixedAsset = Copy(asset), IsCounted = true };
            return Copy(RecAssets.Save(recAsset, r => r.FixedAssetRecAssetID, (r, id) => r.FixedAssetRecAssetID = id));
        }

        public DOFixedAsset CreateFixedAsset()
        {
            return new DOFixedAsset
            {
                AssetDepreciations = new List<DOAssetDepreciation>(),
                Notes = new ObservableCollection<DONoteValue>(),
                Thumbnails = new List<DOResource>(),
                Documents = new List<DOResource>(),
                CustomFields = new List<DOCustomFieldValue>()
            };
        }

        public DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode)
        {
            DOFixedAsset asset = Assets.FirstOrDefault(a => SameText(a.AssetCode, assetCode));
            if (asset == null)
                return null;
            DOFixedAsset copy = Copy(asset);
            copy.AssetID = 0;
            if (clearCode)
                copy.AssetCode = string.Empty;
            return copy;
        }
    }
}
