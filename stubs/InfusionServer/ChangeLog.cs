// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Products;

namespace InfusionServer
{
    /// <summary>
    /// The change log that ChangeAuditViewModel reads: a save of a product, an asset or a GL account that is already
    /// stored writes one DOAuditChange for each logged field whose value differs from the stored record's.
    /// </summary>
    internal static class ChangeLog
    {
        private class Field<T>
        {
            public AuditChangeEntityKey Key;
            public string Description;
            public Func<InfusionStore, T, object> Value;
        }

        private static Field<T> F<T>(AuditChangeEntityKey key, string description, Func<InfusionStore, T, object> value)
        {
            return new Field<T> { Key = key, Description = description, Value = value };
        }

        private static readonly Field<DOProduct>[] ProductFields =
        {
            F<DOProduct>(AuditChangeEntityKey.eProductCode, "Product Code", (s, p) => p.ProductCode),
            F<DOProduct>(AuditChangeEntityKey.eProductDescription, "Description", (s, p) => p.Description),
            F<DOProduct>(AuditChangeEntityKey.eProductActive, "Active", (s, p) => p.IsActive),
            F<DOProduct>(AuditChangeEntityKey.eProductType, "Product Type", (s, p) => p.ProductTypeObject == null ? null : p.ProductTypeObject.Code),
            F<DOProduct>(AuditChangeEntityKey.eProductGroup, "Product Group", (s, p) => p.ProductGroupObject == null ? null : p.ProductGroupObject.Code),
            F<DOProduct>(AuditChangeEntityKey.eProductSubGroup, "Product Sub Group", (s, p) => p.ProductSubGroupObject == null ? null : p.ProductSubGroupObject.Code),
            F<DOProduct>(AuditChangeEntityKey.eProductSellTaxGroup, "Sell Tax Group",
                (s, p) => s.Table<DOFinTaxGroup>().Where(g => g.TaxGroupID == p.SellTaxGroupID).Select(g => g.TaxGroup).FirstOrDefault()),
            F<DOProduct>(AuditChangeEntityKey.eProductStopAllSales, "Stop All Sales", (s, p) => p.StopAllSales),
            F<DOProduct>(AuditChangeEntityKey.eProductAllowDiscounts, "Allow Discounts", (s, p) => p.AllowDiscounts),
            F<DOProduct>(AuditChangeEntityKey.eProductTrackQuantities, "Track Quantities", (s, p) => p.TrackQuantities)
        };

        private static readonly Field<DOFixedAsset>[] AssetFields =
        {
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetCode, "Asset Code", (s, a) => a.AssetCode),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetDescription, "Description", (s, a) => a.Description),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetBarcode, "Barcode", (s, a) => a.Barcode),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetSerialNumber, "Serial Number", (s, a) => a.SerialNumber),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetType, "Asset Type",
                (s, a) => s.Table<DOFixedAssetType>().Where(t => t.FixedAssetTypeID == a.AssetTypeID).Select(t => t.Description).FirstOrDefault()),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetLocation, "Location",
                (s, a) => s.Table<DOFixedAssetLocation>().Where(l => l.FixedAssetLocationID == a.AssetLocationID).Select(l => l.Description).FirstOrDefault()),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetPurchaseDate, "Purchase Date", (s, a) => a.PurchaseDate.ToShortDateString()),
            F<DOFixedAsset>(AuditChangeEntityKey.eAssetPurchaseValue, "Purchase Value", (s, a) => a.PurchaseValue)
        };

        private static readonly Field<DOFinAccountGL>[] AccountFields =
        {
            F<DOFinAccountGL>(AuditChangeEntityKey.eFinanceAccountCode, "Account Code", (s, a) => a.AccountCode),
            F<DOFinAccountGL>(AuditChangeEntityKey.eFinanceAccountName, "Account Name", (s, a) => a.Name),
            F<DOFinAccountGL>(AuditChangeEntityKey.eFinanceAccountActive, "Active", (s, a) => a.IsActive),
            F<DOFinAccountGL>(AuditChangeEntityKey.eFinanceBankAccountNumber, "Bank Account Number", (s, a) => a.BankAccount == null ? null : a.BankAccount.BankAccountNumber),
            F<DOFinAccountGL>(AuditChangeEntityKey.eFinanceBankOpeningRecBalance, "Opening Bank Rec Balance", (s, a) => a.BankAccount == null ? (object)null : a.BankAccount.OpeningBankRecBal)
        };

        /// <summary>Logs what the save of the product changes (the product screen opens its log as eProduct).</summary>
        public static void Record(InfusionStore store, DOProduct product)
        {
            Record(store, InfusionEntity.eProduct, product.ProductID, ProductFields,
                store.Table<DOProduct>().FirstOrDefault(p => product.ProductID != 0 && p.ProductID == product.ProductID), product);
        }

        /// <summary>Logs what the save of the asset changes (the asset screen opens its log as eAsset).</summary>
        public static void Record(InfusionStore store, DOFixedAsset asset)
        {
            Record(store, InfusionEntity.eAsset, asset.AssetID, AssetFields,
                store.Table<DOFixedAsset>().FirstOrDefault(a => asset.AssetID != 0 && a.AssetID == asset.AssetID), asset);
        }

        /// <summary>Logs what the save of the account changes (the account screen opens its log as FinancialAccount).</summary>
        public static void Record(InfusionStore store, DOFinAccountGL account)
        {
            Record(store, InfusionEntity.FinancialAccount, account.AccountID, AccountFields,
                store.Table<DOFinAccountGL>().FirstOrDefault(a => account.AccountID != 0 && a.AccountID == account.AccountID), account);
        }

        private static void Record<T>(InfusionStore store, InfusionEntity entity, int entityID, Field<T>[] fields, T stored, T saved) where T : class
        {
            if (stored == null)
                return;
            DateTime now = DateTime.Now;
            foreach (Field<T> field in fields)
            {
                string oldValue = Text(field.Value(store, stored));
                string newValue = Text(field.Value(store, saved));
                if (oldValue != newValue)
                    store.Table<DOAuditChange>().Add(new DOAuditChange
                    {
                        Entity = entity, EntityID = entityID, AuditKey = field.Key, AuditDesc = field.Description,
                        OldValue = oldValue, NewValue = newValue, CreatedDate = now
                    });
            }
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
