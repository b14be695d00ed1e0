/*
 * Gives the client's screens their fixed-asset calls: each method passes its arguments unchanged
 * to the method of the same name on Channel and returns what that gives back, with nothing
 * checked, converted or cached on the client. Objects move between the calls by type:
 * CreateFixedAssetSaleValue and CalculateSaleValue yield the DOFixedAssetSaleValue that
 * SellFixedAsset takes, the reconciliation calls take the DOFixedAssetReconciliation that
 * CreateFixedAssetReconciliation, GetCurrentReconciliation or SaveReconciliation return, and
 * GetMissingAssetsForRec yields the list that ReconciliationCommit takes. Exceptions that Channel
 * throws reach the caller as they are.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        /// <summary>
        /// Fetched from Channel on each call; unlike the *Cached lookups, ClientCache keeps nothing
        /// of it, so two calls can return different lists.
        /// </summary>
        public List<DOLookupExternal> GetDepreciations()
        {
            return Channel.GetDepreciations();
        }

        /// <summary>
        /// The description goes to Channel as given: a null or empty string is not caught here.
        /// </summary>
        public bool CheckDepreciationNameUnique(string description)
        {
            return Channel.CheckDepreciationNameUnique(description);
        }

        /// <summary>
        /// removeTransactions is passed on untouched; the client itself removes nothing.
        /// </summary>
        public void SaveDepreciation(DOLookupExternal depreciation, bool removeTransactions)
        {
            Channel.SaveDepreciation(depreciation, removeTransactions);
        }

        /// <summary>
        /// includeBlank is forwarded as is; the client adds no entry to the list and strips none
        /// from it.
        /// </summary>
        public List<DOFixedAssetType> GetFixedAssetTypesFull(bool includeBlank)
        {
            return Channel.GetFixedAssetTypesFull(includeBlank);
        }

        public List<DOFixedAssetLocation> GetFixedAssetLocations(bool includeBlank)
        {
            return Channel.GetFixedAssetLocations(includeBlank);
        }

        public List<DOFixedAssetLocation> GetFixedAssetLocationsFull(bool includeBlank)
        {
            return Channel.GetFixedAssetLocationsFull(includeBlank);
        }

        /// <summary>
        /// Both the description and the type id go to Channel; the client compares nothing itself.
        /// </summary>
        public bool IsFixedAssetTypeDescriptionUnique(string description, int fixedAssetTypeID)
        {
            return Channel.IsFixedAssetTypeDescriptionUnique(description, fixedAssetTypeID);
        }

        public bool IsFixedAssetLocationDescriptionUnique(string description, int fixedAssetLocationID)
        {
            return Channel.IsFixedAssetLocationDescriptionUnique(description, fixedAssetLocationID);
        }

        public List<DOFixedAssetTypeLoc> GetFixedAssetTypeLocations(int fixedAssetTypeID)
        {
            return Channel.GetFixedAssetTypeLocations(fixedAssetTypeID);
        }

        /// <summary>
        /// Callers should use the returned object: the argument is only passed through, and this
        /// method does not update it.
        /// </summary>
        public DOFixedAssetTypeLoc SaveFixedAssetTypeLocation(DOFixedAssetTypeLoc typeLocation)
        {
            return Channel.SaveFixedAssetTypeLocation(typeLocation);
        }

        public DOFixedAsset GetFixedAssetByAssetCode(string assetCode)
        {
            return Channel.GetFixedAssetByAssetCode(assetCode);
        }

        /// <summary>
        /// All five filters go to Channel in the order given; nothing here checks assetCodeFrom
        /// against assetCodeTo.
        /// </summary>
        public List<DOFixedAsset> GetFixedAssets(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID)
        {
            return Channel.GetFixedAssets(departmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID);
        }

        /// <summary>
        /// Takes the same five filter arguments as GetFixedAssets, in the same order, with the
        /// destination department last.
        /// </summary>
        public void SwapDepartments(int sourceDepartmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID, int destinationDepartmentID)
        {
            Channel.SwapDepartments(sourceDepartmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID, destinationDepartmentID);
        }

        /// <summary>
        /// The value is a double sent as given; the client makes no sign or zero check.
        /// </summary>
        public void IncreaseAssetValue(int assetID, double value, DateTime date, string note, string assetCode)
        {
            Channel.IncreaseAssetValue(assetID, value, date, note, assetCode);
        }

        /// <summary>
        /// Only processTo goes to Channel; this call takes no start date.
        /// </summary>
        public void ProcessDepreciation(DateTime processTo)
        {
            Channel.ProcessDepreciation(processTo);
        }

        public DOFixedAssetSaleValue CreateFixedAssetSaleValue()
        {
            return Channel.CreateFixedAssetSaleValue();
        }

        /// <summary>
        /// The result has the type that SellFixedAsset takes as its saleValue, so a screen can work
        /// out the figures first and sell with them afterwards.
        /// </summary>
        public DOFixedAssetSaleValue CalculateSaleValue(int assetID, double saleValue, DateTime saleDate)
        {
            return Channel.CalculateSaleValue(assetID, saleValue, saleDate);
        }

        /// <summary>
        /// suppressExceptions is handed on; whether a failure comes back as false or as an
        /// exception is up to Channel, not this method.
        /// </summary>
        public bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset)
        {
            return Channel.ValidateAssetSaleAccountCodes(suppressExceptions, asset);
        }

        public void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note)
        {
            Channel.SellFixedAsset(assetID, saleValue, note);
        }

        /// <summary>
        /// The GL codes go to validation only: AdjustFixedAssetValue below takes the asset alone.
        /// </summary>
        public bool ValidateAdjustFixedAsset(DOFixedAssetGLCode glCodes, bool suppressExceptions, DOFixedAsset asset)
        {
            return Channel.ValidateAdjustFixedAsset(glCodes, suppressExceptions, asset);
        }

        public void AdjustFixedAssetValue(DOFixedAsset asset)
        {
            Channel.AdjustFixedAssetValue(asset);
        }

        public DOFixedAssetBookValue CalculateBookValue(int assetID, int depreciationID)
        {
            return Channel.CalculateBookValue(assetID, depreciationID);
        }

        /// <summary>
        /// The three include flags are passed separately; none is defaulted or combined here.
        /// </summary>
        public List<DOFixedAssetResult> SearchFixedAssets(FixedAssetGridViewDef viewDef, bool includeActive, bool includeInactive, bool includeSold)
        {
            return Channel.SearchFixedAssets(viewDef, includeActive, includeInactive, includeSold);
        }

        /// <summary>
        /// These one-line members forward like the rest; none of them touches ClientCache, so none
        /// drops a cached lookup list.
        /// </summary>
        public void DeleteFixedAsset(int assetID) { Channel.DeleteFixedAsset(assetID); }

        public void ReverseAssetSale(int assetID) { Channel.ReverseAssetSale(assetID); }

        public bool IsAssetCodeUnique(string assetCode) { return Channel.IsAssetCodeUnique(assetCode); }

        public void SaveFixedAsset(DOFixedAsset asset, bool recalculateDepreciation) { Channel.SaveFixedAsset(asset, recalculateDepreciation); }

        public List<DOFixedAssetGroup> GetFixedAssetGroups() { return Channel.GetFixedAssetGroups(); }

        public DOFixedAssetType CreateFixedAssetType() { return Channel.CreateFixedAssetType(); }

        public DOFixedAssetType GetFixedAssetTypeByID(int fixedAssetTypeID) { return Channel.GetFixedAssetTypeByID(fixedAssetTypeID); }

        /// <summary>
        /// isChild is forwarded unchanged; the type returned is Channel's, not the argument.
        /// </summary>
        public DOFixedAssetType SaveFixedAssetType(DOFixedAssetType type, bool isChild) { return Channel.SaveFixedAssetType(type, isChild); }

        public void SaveFixedAssetTypes(List<DOFixedAssetType> types) { Channel.SaveFixedAssetTypes(types); }

        public void PurgeFixedAssetType(DOFixedAssetType type) { Channel.PurgeFixedAssetType(type); }

        public DOFixedAssetLocation CreateFixedAssetLocation() { return Channel.CreateFixedAssetLocation(); }

        public DOFixedAssetLocation SaveFixedAssetLocation(DOFixedAssetLocation location) { return Channel.SaveFixedAssetLocation(location); }

        public void SaveFixedAssetLocations(List<DOFixedAssetLocation> locations) { Channel.SaveFixedAssetLocations(locations); }

        public void PurgeFixedAssetLocation(DOFixedAssetLocation location) { Channel.PurgeFixedAssetLocation(location); }

        /// <summary>
        /// Its items have the type that ReverseAndDeleteTransactions takes, one transaction per
        /// call.
        /// </summary>
        public List<DOFixedAssetTransaction> GetFixedAssetTransactions(int assetID, int depreciationID, DateTime from, DateTime to)
        {
            return Channel.GetFixedAssetTransactions(assetID, depreciationID, from, to);
        }

        public void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction) { Channel.ReverseAndDeleteTransactions(transaction); }

        public List<DOFixedAssetJournalExport> GetJournalExports() { return Channel.GetJournalExports(); }

        /// <summary>
        /// Takes an export's id rather than a DOFixedAssetJournalExport from GetJournalExports; the
        /// string comes straight from Channel.
        /// </summary>
        public string ExportJournals(JournalExportTypes exportType, int journalExportID) { return Channel.ExportJournals(exportType, journalExportID); }

        public DOFixedAssetReconciliation GetCurrentReconciliation() { return Channel.GetCurrentReconciliation(); }

        public DOFixedAssetReconciliation CreateFixedAssetReconciliation(bool isSingleUser) { return Channel.CreateFixedAssetReconciliation(isSingleUser); }

        public DOFixedAssetReconciliation SaveReconciliation(DOFixedAssetReconciliation reconciliation) { return Channel.SaveReconciliation(reconciliation); }

        /// <summary>
        /// validate is passed along with the other three arguments; the staff member is sent as
        /// given.
        /// </summary>
        public DOFixedAssetRecUser ReconciliationEnrolUser(DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation, DOStaffMember staffMember, bool validate)
        {
            return Channel.ReconciliationEnrolUser(location, reconciliation, staffMember, validate);
        }

        public List<DOFixedAssetRecUser> GetEnrolledRecUsers(DOFixedAssetReconciliation reconciliation) { return Channel.GetEnrolledRecUsers(reconciliation); }

        public List<DOFixedAssetLocation> GetRecNonFinalisedLocations(DOFixedAssetReconciliation reconciliation, bool includeBlank)
        {
            return Channel.GetRecNonFinalisedLocations(reconciliation, includeBlank);
        }

        public List<DOFixedAssetRecAsset> GetRecAssets(DOFixedAssetReconciliation reconciliation, DOFixedAssetLocation location) { return Channel.GetRecAssets(reconciliation, location); }

        public DOFixedAssetRecUser SaveReconciliationUser(DOFixedAssetRecUser recUser) { return Channel.SaveReconciliationUser(recUser); }

        public void SaveReconciliationAssets(List<DOFixedAssetRecAsset> recAssets) { Channel.SaveReconciliationAssets(recAssets); }

        /// <summary>
        /// Its list has the type that ReconciliationCommit takes as missingAssets.
        /// </summary>
        public List<DOFixedAsset> GetMissingAssetsForRec(DOFixedAssetReconciliation reconciliation) { return Channel.GetMissingAssetsForRec(reconciliation); }

        public void ReconciliationCommit(DOFixedAssetReconciliation reconciliation, List<DOFixedAsset> missingAssets) { Channel.ReconciliationCommit(reconciliation, missingAssets); }

        public void ReconciliationRemoveUser(DOFixedAssetRecUser recUser) { Channel.ReconciliationRemoveUser(recUser); }

        /// <summary>
        /// Takes both the reconciliation and a rec user, where ReconciliationRemoveUser takes only
        /// the user.
        /// </summary>
        public void ReconciliationCancel(DOFixedAssetReconciliation reconciliation, DOFixedAssetRecUser recUser) { Channel.ReconciliationCancel(reconciliation, recUser); }

        /// <summary>
        /// The asset is named by its code, not by an id, together with the target location and the
        /// reconciliation.
        /// </summary>
        public DOFixedAssetRecAsset TransferRecAssetToLoc(string assetCode, DOFixedAssetLocation location, DOFixedAssetReconciliation reconciliation)
        {
            return Channel.TransferRecAssetToLoc(assetCode, location, reconciliation);
        }

        public DOFixedAsset CreateFixedAsset()
        {
            return Channel.CreateFixedAsset();
        }

        /// <summary>
        /// clearCode is forwarded as is; the duplicate comes from Channel.
        /// </summary>
        public DOFixedAsset DuplicateFixedAssetByAssetCode(string assetCode, bool clearCode)
        {
            return Channel.DuplicateFixedAssetByAssetCode(assetCode, clearCode);
        }
    }
}
