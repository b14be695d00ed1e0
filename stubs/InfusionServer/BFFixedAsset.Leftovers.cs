// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.FixedAsset;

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

        public void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction)
        {
            Transactions.RemoveAll(t => t.FixedAssetTransactionID == transaction.FixedAssetTransactionID);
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
                    return string.Empty;
                var export = _server.Store.Table<DOFixedAssetJournalExport>()
                    .Save(new DOFixedAssetJournalExport { ExportDate = DateTime.Today }, e => e.JournalExportID, (e, id) => e.JournalExportID = id);
                journalExportID = export.JournalExportID;
                foreach (DOFixedAssetTransaction transaction in Transactions.Where(t => t.JournalExportID == 0))
                    transaction.JournalExportID = journalExportID;
            }
            var csv = new StringBuilder();
            foreach (DOFixedAssetTransaction transaction in Transactions.Where(t => t.JournalExportID == journalExportID))
                csv.AppendLine(string.Join(",", transaction.CreatedDate.ToString("d", CultureInfo.InvariantCulture), transaction.AssetID, transaction.TransactionType, transaction.Detail));
            return csv.ToString();
        }
    }
}
