using System;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public List<DOLookupExternal> GetDepreciations()
        {
            return Channel.GetDepreciations();
        }

        public bool CheckDepreciationNameUnique(string description)
        {
            return Channel.CheckDepreciationNameUnique(description);
        }

        public void SaveDepreciation(DOLookupExternal depreciation, bool removeTransactions)
        {
            Channel.SaveDepreciation(depreciation, removeTransactions);
        }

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

        public DOFixedAssetTypeLoc SaveFixedAssetTypeLocation(DOFixedAssetTypeLoc typeLocation)
        {
            return Channel.SaveFixedAssetTypeLocation(typeLocation);
        }

        public DOFixedAsset GetFixedAssetByAssetCode(string assetCode)
        {
            return Channel.GetFixedAssetByAssetCode(assetCode);
        }

        public List<DOFixedAsset> GetFixedAssets(int departmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID)
        {
            return Channel.GetFixedAssets(departmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID);
        }

        public void SwapDepartments(int sourceDepartmentID, string assetCodeFrom, string assetCodeTo, int fixedAssetTypeID, int fixedAssetLocationID, int destinationDepartmentID)
        {
            Channel.SwapDepartments(sourceDepartmentID, assetCodeFrom, assetCodeTo, fixedAssetTypeID, fixedAssetLocationID, destinationDepartmentID);
        }

        public void IncreaseAssetValue(int assetID, double value, DateTime date, string note, string assetCode)
        {
            Channel.IncreaseAssetValue(assetID, value, date, note, assetCode);
        }

        public void ProcessDepreciation(DateTime processTo)
        {
            Channel.ProcessDepreciation(processTo);
        }

        public DOFixedAssetSaleValue CreateFixedAssetSaleValue()
        {
            return Channel.CreateFixedAssetSaleValue();
        }

        public DOFixedAssetSaleValue CalculateSaleValue(int assetID, double saleValue, DateTime saleDate)
        {
            return Channel.CalculateSaleValue(assetID, saleValue, saleDate);
        }

        public bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset)
        {
            return Channel.ValidateAssetSaleAccountCodes(suppressExceptions, asset);
        }

        public void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note)
        {
            Channel.SellFixedAsset(assetID, saleValue, note);
        }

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
    }
}
