using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>The depreciation groups (the system's accounting group and the tax group).</summary>
        List<DOLookupExternal> GetDepreciations();

        bool CheckDepreciationNameUnique(string description);

        /// <summary>Saves a depreciation group; removeTransactions clears the depreciation its assets have had in it.</summary>
        void SaveDepreciation(DOLookupExternal depreciation, bool removeTransactions);

        /// <summary>The types with their parent and children joined.</summary>
        List<DOFixedAssetType> GetFixedAssetTypesFull(bool includeBlank);

        List<DOFixedAssetLocation> GetFixedAssetLocations(bool includeBlank);

        /// <summary>The locations with their children joined.</summary>
        List<DOFixedAssetLocation> GetFixedAssetLocationsFull(bool includeBlank);

        bool IsFixedAssetTypeDescriptionUnique(string description, int fixedAssetTypeID);

        bool IsFixedAssetLocationDescriptionUnique(string description, int fixedAssetLocationID);

        /// <summary>The GL codes of the type at each location.</summary>
        List<DOFixedAssetTypeLoc> GetFixedAssetTypeLocations(int fixedAssetTypeID);

        DOFixedAssetTypeLoc SaveFixedAssetTypeLocation(DOFixedAssetTypeLoc typeLocation);

        DOFixedAsset GetFixedAssetByAssetCode(string assetCode);

        /// <summary>The assets of a department (0: all) whose codes run from..to, of a type and location (0: any).</summary>
        List<DOFixedAsset> GetFixedAssets(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID);

        /// <summary>Moves the assets that GetFixedAssets gives to the destination department.</summary>
        void SwapDepartments(int sourceDepartmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID, int destinationDepartmentID);

        void IncreaseAssetValue(int assetID, double value, DateTime date, string note, string assetCode);

        /// <summary>Depreciates the assets month by month up to the month end given.</summary>
        void ProcessDepreciation(DateTime processTo);

        DOFixedAssetSaleValue CreateFixedAssetSaleValue();

        DOFixedAssetSaleValue CalculateSaleValue(int assetID, double saleValue, DateTime saleDate);

        /// <summary>Checks that the gain and loss on sale accounts are set; throws a ValidationException unless suppressed.</summary>
        bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset);

        void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note);

        /// <summary>Checks that the adjustment account is set (in the codes given, else the asset type's).</summary>
        bool ValidateAdjustFixedAsset(DOFixedAssetGLCode glCodes, bool suppressExceptions, DOFixedAsset asset);

        /// <summary>Saves the asset's adjusted purchase value and depreciation.</summary>
        void AdjustFixedAssetValue(DOFixedAsset asset);

        DOFixedAssetBookValue CalculateBookValue(int assetID, int depreciationID);
    }
}
