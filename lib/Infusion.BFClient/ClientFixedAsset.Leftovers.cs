using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold)
        {
            return Channel.SearchFixedAssets(viewDef, includeActive, includeInactive, includeSold);
        }

        public void DeleteFixedAsset(int assetID) { Channel.DeleteFixedAsset(assetID); }
        public void ReverseAssetSale(int assetID) { Channel.ReverseAssetSale(assetID); }
        public bool IsAssetCodeUnique(string assetCode) { return Channel.IsAssetCodeUnique(assetCode); }
        public void SaveFixedAsset(DOFixedAsset asset, bool recalculateDepreciation) { Channel.SaveFixedAsset(asset, recalculateDepreciation); }
        public List<DOFixedAssetGroup> GetFixedAssetGroups() { return Channel.GetFixedAssetGroups(); }
        public DOFixedAssetType CreateFixedAssetType() { return Channel.CreateFixedAssetType(); }
        public DOFixedAssetType GetFixedAssetTypeByID(int fixedAssetTypeID) { return Channel.GetFixedAssetTypeByID(fixedAssetTypeID); }
        public DOFixedAssetType SaveFixedAssetType(DOFixedAssetType type, bool isChild) { return Channel.SaveFixedAssetType(type, isChild); }
        public void SaveFixedAssetTypes(List<DOFixedAssetType> types) { Channel.SaveFixedAssetTypes(types); }
        public void PurgeFixedAssetType(DOFixedAssetType type) { Channel.PurgeFixedAssetType(type); }
        public DOFixedAssetLocation CreateFixedAssetLocation() { return Channel.CreateFixedAssetLocation(); }
        public DOFixedAssetLocation SaveFixedAssetLocation(DOFixedAssetLocation location) { return Channel.SaveFixedAssetLocation(location); }
        public void SaveFixedAssetLocations(List<DOFixedAssetLocation> locations) { Channel.SaveFixedAssetLocations(locations); }
        public void PurgeFixedAssetLocation(DOFixedAssetLocation location) { Channel.PurgeFixedAssetLocation(location); }

        public List<DOFixedAssetTransaction> GetFixedAssetTransactions(int assetID, int depreciationID, DateTime from, DateTime to)
        {
            return Channel.GetFixedAssetTransactions(assetID, depreciationID, from, to);
        }

        public void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction) { Channel.ReverseAndDeleteTransactions(transaction); }
        public List<DOFixedAssetJournalExport> GetJournalExports() { return Channel.GetJournalExports(); }
        public string ExportJournals(JournalExportTypes exportType, int journalExportID) { return Channel.ExportJournals(exportType, journalExportID); }

        public DOFixedAssetReconciliation GetCurrentReconciliation() { return Channel.GetCurrentReconciliation(); }
        public DOFixedAssetReconciliation CreateFixedAssetReconciliation(bool isSingleUser) { return Channel.CreateFixedAssetReconciliation(isSingleUser); }
        public DOFixedAssetReconciliation SaveReconciliation(DOFixedAssetReconciliation reconciliation) { return Channel.SaveReconciliation(reconciliation); }

        public DOFixedAssetRecUser ReconciliationEnrolUser(DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation, DOStaffMember staffMember, bool force)
        {
            return Channel.ReconciliationEnrolUser(location, reconciliation, staffMember, force);
        }

        public List<DOFixedAssetRecUser> GetEnrolledRecUsers(DOFixedAssetReconciliation reconciliation) { return Channel.GetEnrolledRecUsers(reconciliation); }

        public List<DOFixedAssetLocation> GetRecNonFinalisedLocations(DOFixedAssetReconciliation reconciliation, bool includeBlank)
        {
            return Channel.GetRecNonFinalisedLocations(reconciliation, includeBlank);
        }

        public List<DOFixedAssetRecAsset> GetRecAssets(DOFixedAssetReconciliation reconciliation, DOFixedAssetLocation location) { return Channel.GetRecAssets(reconciliation, location); }
        public DOFixedAssetRecUser SaveReconciliationUser(DOFixedAssetRecUser recUser) { return Channel.SaveReconciliationUser(recUser); }
        public void SaveReconciliationAssets(List<DOFixedAssetRecAsset> recAssets) { Channel.SaveReconciliationAssets(recAssets); }
        public List<DOFixedAsset> GetMissingAssetsForRec(DOFixedAssetReconciliation reconciliation) { return Channel.GetMissingAssetsForRec(reconciliation); }
        public void ReconciliationCommit(DOFixedAssetReconciliation reconciliation, List<DOFixedAsset> missingAssets) { Channel.ReconciliationCommit(reconciliation, missingAssets); }
        public void ReconciliationRemoveUser(DOFixedAssetRecUser recUser) { Channel.ReconciliationRemoveUser(recUser); }
        public void ReconciliationCancel(DOFixedAssetReconciliation reconciliation, DOFixedAssetRecUser recUser) { Channel.ReconciliationCancel(reconciliation, recUser); }

        public DOFixedAssetRecAsset TransferRecAssetToLoc(string assetCode, DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation)
        {
            return Channel.TransferRecAssetToLoc(assetCode, location, reconciliation);
        }
    }
}
