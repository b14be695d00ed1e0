using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>The fixed assets as the search grid lists them, the sold ones too when asked.</summary>
        List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold);
        void DeleteFixedAsset(int assetID);
        /// <summary>Undoes the asset's sale: it is held again.</summary>
        void ReverseAssetSale(int assetID);
        bool IsAssetCodeUnique(string assetCode);
        /// <summary>Keeps the asset; its book values are worked out again from its purchase when asked.</summary>
        void SaveFixedAsset(DOFixedAsset asset, bool recalculateDepreciation);
        List<DOFixedAssetGroup> GetFixedAssetGroups();
        DOFixedAssetType CreateFixedAssetType();
        DOFixedAssetType GetFixedAssetTypeByID(int fixedAssetTypeID);
        DOFixedAssetType SaveFixedAssetType(DOFixedAssetType type, bool isChild);
        void SaveFixedAssetTypes(List<DOFixedAssetType> types);
        /// <summary>Removes the type; refused while an asset is of it.</summary>
        void PurgeFixedAssetType(DOFixedAssetType type);
        DOFixedAssetLocation CreateFixedAssetLocation();
        DOFixedAssetLocation SaveFixedAssetLocation(DOFixedAssetLocation location);
        void SaveFixedAssetLocations(List<DOFixedAssetLocation> locations);
        /// <summary>Removes the location; refused while an asset is at it.</summary>
        void PurgeFixedAssetLocation(DOFixedAssetLocation location);
        /// <summary>The asset's transactions under the depreciation group, dated within the days given.</summary>
        List<DOFixedAssetTransaction> GetFixedAssetTransactions(int assetID, int depreciationID, DateTime from, DateTime to);
        void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction);
        List<DOFixedAssetJournalExport> GetJournalExports();
        /// <summary>
        /// The journals of the export as CSV text (date, asset, detail); export 0 makes a new export of the
        /// transactions not exported yet.
        /// </summary>
        string ExportJournals(JournalExportTypes exportType, int journalExportID);
    }
}
