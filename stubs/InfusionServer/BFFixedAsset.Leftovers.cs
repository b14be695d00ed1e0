// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFFixedAsset
    {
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

        public DOFixedAssetRecUser ReconciliationEnrolUser(DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation, DOStaffMember staffMember, bool force)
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
    }
}
