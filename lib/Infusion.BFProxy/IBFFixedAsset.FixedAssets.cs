using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>The depreciation groups (the system's accounting group and the tax group).</summary>
        List<DOLookupExternal> GetDepreciations();

        /// <summary>
        /// Takes the description alone, with no group ID.
        /// </summary>
        bool CheckDepreciationNameUnique(string description);

        /// <summary>Saves a depreciation group; removeTransactions clears the depreciation its assets have had in it.</summary>
        void SaveDepreciation(DOLookupExternal depreciation, bool removeTransactions);

        /// <summary>The types with their parent and children joined.</summary>
        List<DOFixedAssetType> GetFixedAssetTypesFull(bool includeBlank);

        List<DOFixedAssetLocation> GetFixedAssetLocations(bool includeBlank);

        /// <summary>The locations with their children joined.</summary>
        List<DOFixedAssetLocation> GetFixedAssetLocationsFull(bool includeBlank);

        /// <summary>
        /// Takes both the description and the type's ID.
        /// </summary>
        bool IsFixedAssetTypeDescriptionUnique(string description, int fixedAssetTypeID);

        /// <summary>
        /// Takes both the description and the location's ID.
        /// </summary>
        bool IsFixedAssetLocationDescriptionUnique(string description, int fixedAssetLocationID);

        /// <summary>The GL codes of the type at each location.</summary>
        List<DOFixedAssetTypeLoc> GetFixedAssetTypeLocations(int fixedAssetTypeID);

        /// <summary>
        /// Returns a DOFixedAssetTypeLoc of the same kind as GetFixedAssetTypeLocations lists.
        /// </summary>
        DOFixedAssetTypeLoc SaveFixedAssetTypeLocation(DOFixedAssetTypeLoc typeLocation);

        DOFixedAsset GetFixedAssetByAssetCode(string assetCode);

        /// <summary>The assets of a department (0: all) whose codes run from..to, of a type and location (0: any).</summary>
        List<DOFixedAsset> GetFixedAssets(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID);

        /// <summary>Moves the assets that GetFixedAssets gives to the destination department.</summary>
        void SwapDepartments(int sourceDepartmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID, int destinationDepartmentID);

        /// <summary>
        /// The asset is named both by ID and by code. The value is a double.
        /// </summary>
        void IncreaseAssetValue(int assetID, double value, DateTime date, string note, string assetCode);

        /// <summary>Depreciates the assets month by month up to the month end given.</summary>
        void ProcessDepreciation(DateTime processTo);

        /// <summary>
        /// Gives the type that CalculateSaleValue returns and SellFixedAsset takes.
        /// </summary>
        DOFixedAssetSaleValue CreateFixedAssetSaleValue();

        /// <summary>
        /// The result is what SellFixedAsset takes as saleValue.
        /// </summary>
        DOFixedAssetSaleValue CalculateSaleValue(int assetID, double saleValue, DateTime saleDate);

        /// <summary>Checks that the gain and loss on sale accounts are set; throws a ValidationException unless suppressed.</summary>
        bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset);

        /// <summary>
        /// ValidateAssetSaleAccountCodes is the matching check of the sale accounts for the asset.
        /// </summary>
        void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note);

        /// <summary>Checks that the adjustment account is set (in the codes given, else the asset type's).</summary>
        bool ValidateAdjustFixedAsset(DOFixedAssetGLCode glCodes, bool suppressExceptions, DOFixedAsset asset);

        /// <summary>Saves the asset's adjusted purchase value and depreciation.</summary>
        void AdjustFixedAssetValue(DOFixedAsset asset);

        /// <summary>
        /// depreciationID picks the group, as it does in GetFixedAssetTransactions.
        /// </summary>
        DOFixedAssetBookValue CalculateBookValue(int assetID, int depreciationID);

        /// <summary>The fixed assets as the search grid lists them, the sold ones too when asked.</summary>
        List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold);

        void DeleteFixedAsset(int assetID);

        /// <summary>Undoes the asset's sale: it is held again.</summary>
        void ReverseAssetSale(int assetID);

        /// <summary>
        /// Takes the code alone, with no asset ID.
        /// </summary>
        bool IsAssetCodeUnique(string assetCode);

        /// <summary>Keeps the asset; its book values are worked out again from its purchase when asked.</summary>
        void SaveFixedAsset(DOFixedAsset asset, bool recalculateDepreciation);

        List<DOFixedAssetGroup> GetFixedAssetGroups();

        /// <summary>
        /// Gives a DOFixedAssetType for SaveFixedAssetType or SaveFixedAssetTypes.
        /// </summary>
        DOFixedAssetType CreateFixedAssetType();

        DOFixedAssetType GetFixedAssetTypeByID(int fixedAssetTypeID);

        /// <summary>
        /// Returns a DOFixedAssetType. isChild goes with the type.
        /// </summary>
        DOFixedAssetType SaveFixedAssetType(DOFixedAssetType type, bool isChild);

        /// <summary>
        /// Takes the whole list in one call.
        /// </summary>
        void SaveFixedAssetTypes(List<DOFixedAssetType> types);

        /// <summary>Removes the type; refused while an asset is of it.</summary>
        void PurgeFixedAssetType(DOFixedAssetType type);

        /// <summary>
        /// Gives a DOFixedAssetLocation for SaveFixedAssetLocation or SaveFixedAssetLocations.
        /// </summary>
        DOFixedAssetLocation CreateFixedAssetLocation();

        DOFixedAssetLocation SaveFixedAssetLocation(DOFixedAssetLocation location);

        /// <summary>
        /// Takes the whole list in one call.
        /// </summary>
        void SaveFixedAssetLocations(List<DOFixedAssetLocation> locations);

        /// <summary>Removes the location; refused while an asset is at it.</summary>
        void PurgeFixedAssetLocation(DOFixedAssetLocation location);

        /// <summary>The asset's transactions under the depreciation group, dated within the days given.</summary>
        List<DOFixedAssetTransaction> GetFixedAssetTransactions(int assetID, int depreciationID, DateTime from, DateTime to);

        /// <summary>
        /// Takes a single transaction, of the type GetFixedAssetTransactions lists.
        /// </summary>
        void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction);

        /// <summary>
        /// Each export's ID is what ExportJournals takes as journalExportID.
        /// </summary>
        List<DOFixedAssetJournalExport> GetJournalExports();

        /// <summary>
        /// The server file that holds the journals of the export as CSV (date, asset, type, detail), or null when
        /// there are none; export 0 makes a new export of the transactions not exported yet.
        /// </summary>
        string ExportJournals(JournalExportTypes exportType, int journalExportID);

        /// <summary>The reconciliation not committed yet, or null.</summary>
        DOFixedAssetReconciliation GetCurrentReconciliation();

        /// <summary>
        /// isSingleUser is fixed when the reconciliation is made.
        /// </summary>
        DOFixedAssetReconciliation CreateFixedAssetReconciliation(bool isSingleUser);

        DOFixedAssetReconciliation SaveReconciliation(DOFixedAssetReconciliation reconciliation);

        /// <summary>Enrols the staff member to count the assets at the location.</summary>
        DOFixedAssetRecUser ReconciliationEnrolUser(DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation, DOStaffMember staffMember, bool validate);

        /// <summary>
        /// The users that ReconciliationEnrolUser has added to the reconciliation.
        /// </summary>
        List<DOFixedAssetRecUser> GetEnrolledRecUsers(DOFixedAssetReconciliation reconciliation);

        /// <summary>The locations that no enrolled user counts yet.</summary>
        List<DOFixedAssetLocation> GetRecNonFinalisedLocations(DOFixedAssetReconciliation reconciliation, bool includeBlank);

        /// <summary>The counts of the reconciliation of the assets at the location (one for each asset there).</summary>
        List<DOFixedAssetRecAsset> GetRecAssets(DOFixedAssetReconciliation reconciliation, DOFixedAssetLocation location);

        /// <summary>
        /// Takes a DOFixedAssetRecUser, as ReconciliationEnrolUser returns.
        /// </summary>
        DOFixedAssetRecUser SaveReconciliationUser(DOFixedAssetRecUser recUser);

        /// <summary>
        /// Takes the counts as GetRecAssets lists them.
        /// </summary>
        void SaveReconciliationAssets(List<DOFixedAssetRecAsset> recAssets);

        /// <summary>The assets (not sold) that the reconciliation has not counted.</summary>
        List<DOFixedAsset> GetMissingAssetsForRec(DOFixedAssetReconciliation reconciliation);

        /// <summary>Ends the reconciliation.</summary>
        void ReconciliationCommit(DOFixedAssetReconciliation reconciliation, List<DOFixedAsset> missingAssets);

        /// <summary>
        /// Takes a user as GetEnrolledRecUsers lists them.
        /// </summary>
        void ReconciliationRemoveUser(DOFixedAssetRecUser recUser);

        /// <summary>Drops the reconciliation with its users and counts.</summary>
        void ReconciliationCancel(DOFixedAssetReconciliation reconciliation, DOFixedAssetRecUser recUser);

        /// <summary>Moves the asset to the location and counts it there.</summary>
        DOFixedAssetRecAsset TransferRecAssetToLoc(string assetCode, DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation);

        /// <summary>A new fixed asset, not saved yet.</summary>
        DOFixedAsset CreateFixedAsset();

        /// <summary>A copy of the asset to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode);
    }
}
