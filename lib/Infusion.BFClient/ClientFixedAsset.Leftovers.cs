using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;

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
    }
}
