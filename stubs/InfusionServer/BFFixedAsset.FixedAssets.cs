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
            asset.PurchaseValue += value;
            foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations)
                assetDep.CurrentBookValue += value;
            Record(asset, DepreciationIDs(asset), AssetTransactionType.Addition, date, value, string.IsNullOrWhiteSpace(note) ? "Increase in value" : note, t => t.AssetGLID, t => t.AdjustGLID);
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
                        assetDep.CurrentYearDepreciation += amount;
                        assetDep.CurrentBookValue -= amount;
                        assetDep.DepLastProcessed = month;
                        if (amount != 0)
                            Record(asset, new[] { assetDep.Depreciation.LookupID }, AssetTransactionType.Depreciation, month, amount, CurrentYearDepreciation,
                                assetDep.Depreciation.IsSystem ? t => t.ExpenseDepGLID : (Func<DOFixedAssetGLCode, string>)null, t => t.AccumDepGLID);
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

        public bool ValidateAssetSaleAccountCodes(bool suppressExceptions, DOFixedAsset asset)
        {
            if (TypeCode(asset.AssetTypeID, t => t.GainGLID) != null && TypeCode(asset.AssetTypeID, t => t.LossGLID) != null)
                return true;
            return Refuse(suppressExceptions, "Please ensure the Gain and Loss on Sale accounts of this Asset's type have been set up.");
        }

        public void SellFixedAsset(int assetID, DOFixedAssetSaleValue saleValue, string note)
        {
            DOFixedAsset asset = Asset(assetID);
            double bookValue = CalculateSaleValue(assetID, saleValue.SaleValue, saleValue.SaleDate).BookValue;
            double gain = Math.Round(saleValue.SaleValue - bookValue, 2);
            asset.SoldDate = saleValue.SaleDate;
            string detail = string.Format("Sold for {0:0.00}, book value {1:0.00}: {2} {3:0.00}{4}", saleValue.SaleValue, bookValue,
                gain < 0 ? "loss on sale" : "gain on sale", Math.Abs(gain), string.IsNullOrWhiteSpace(note) ? string.Empty : " - " + note);
            Record(asset, DepreciationIDs(asset), AssetTransactionType.Sale, saleValue.SaleDate, saleValue.SaleValue, detail,
                t => t.AssetGLID, gain < 0 ? t => t.LossGLID : (Func<DOFixedAssetGLCode, string>)(t => t.GainGLID), gain);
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
            saved.PurchaseValue = asset.PurchaseValue;
            saved.AssetDepreciations = asset.AssetDepreciations.Select(Copy).ToList();
            foreach (DOAssetDepreciation assetDep in saved.AssetDepreciations)
                assetDep.CurrentBookValue = saved.PurchaseValue - assetDep.AccumulatedDepreciation - assetDep.CurrentYearDepreciation;
            if (difference != 0)
                Record(saved, DepreciationIDs(saved), AssetTransactionType.Revaluation, DateTime.Today, difference, "Adjustment", t => t.AssetGLID, t => t.AdjustGLID);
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
    }
}
