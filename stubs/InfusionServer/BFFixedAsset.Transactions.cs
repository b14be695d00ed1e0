// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    /// <summary>
    /// What each fixed-asset operation leaves behind: a DOFixedAssetTransaction of the asset and depreciation, and the
    /// ledger journals of the same audit number on the accounts of the asset type's GL codes (of the nearest parent type
    /// that has the code; gain and loss on sale also of the company's fixed-asset setup). A posting to a code with no account
    /// of the chart is refused with the sale's message before anything is recorded (a sale's codes when its asset is chosen),
    /// unless the type names none of its codes (no ledger).
    /// </summary>
    public partial class BFFixedAsset
    {
        private const string CurrentYearDepreciation = "Current Year Depreciation";

        /// <summary>Records the transaction on each depreciation of the asset named, and journals its amount (or the journal amount) from the credit code's account to the debit code's (none without a debit code); hands back their audit number.</summary>
        private long Record(DOFixedAsset asset, int[] depreciationIDs, AssetTransactionType type, DateTime date, double amount, string detail,
                            Func<DOFixedAssetGLCode, string> debitCode, Func<DOFixedAssetGLCode, string> creditCode, double? journalAmount = null)
        {
            // A type that names neither code keeps the posting out of the ledger; one that names either needs both accounts.
            if (debitCode != null && (TypeCode(asset.AssetTypeID, t => debitCode(t)) ?? TypeCode(asset.AssetTypeID, t => creditCode(t))) != null)
                HasAccounts(false, asset, debitCode, creditCode);
            long auditNum = _server.Store.Table<DOFinJournal>().Select(j => j.AuditNum)
                .Concat(Transactions.Select(t => (long)t.AuditNum)).DefaultIfEmpty().Max() + 1;
            foreach (int depreciationID in depreciationIDs)
            {
                Transactions.Save(new DOFixedAssetTransaction
                {
                    AssetID = asset.AssetID,
                    DepreciationID = depreciationID,
                    AuditNum = (int)auditNum,
                    TransactionType = type,
                    Detail = detail,
                    CreatedDate = date,
                    Amount = amount,
                    CanReverseTransaction = type != AssetTransactionType.Sale
                }, t => t.FixedAssetTransactionID, (t, id) => t.FixedAssetTransactionID = id);
            }
            if (debitCode == null)
                return auditNum;
            amount = journalAmount ?? amount;
            if (amount < 0)
            {
                Func<DOFixedAssetGLCode, string> swap = debitCode;
                debitCode = creditCode;
                creditCode = swap;
                amount = -amount;
            }
            Journal(AccountOfCode(asset.AssetTypeID, debitCode), date, amount, auditNum);
            Journal(AccountOfCode(asset.AssetTypeID, creditCode), date, -amount, auditNum);
            return auditNum;
        }

        /// <summary>The depreciations of the asset.</summary>
        private static int[] DepreciationIDs(DOFixedAsset asset)
        {
            return asset.AssetDepreciations.Select(d => d.Depreciation.LookupID).ToArray();
        }

        private void Journal(DOFinAccountGL account, DateTime date, double amount, long auditNum)
        {
            if (account == null || amount == 0)
                return;
            ((BFFinancial)_server.GetService(typeof(IBFFinancial))).AddJournal(account.AccountID, date, amount, auditNum);
        }

        /// <summary>The account of the type's GL code (or of the fixed-asset setup's gain or loss on sale code): the account ID the screens keep there, or an account code.</summary>
        private DOFinAccountGL AccountOfCode(int fixedAssetTypeID, Func<DOFixedAssetGLCode, string> code)
        {
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().FirstOrDefault();
            var setup = new DOFixedAssetGLCode
            {
                GainGLID = settings == null ? null : settings.FixedAsset_GainOnSaleGLID,
                LossGLID = settings == null ? null : settings.FixedAsset_LossOnSaleGLID
            };
            string accountCode = TypeCode(fixedAssetTypeID, t => code(t)) ?? code(setup);
            int accountID;
            var accounts = _server.Store.Table<DOFinAccountGL>();
            return string.IsNullOrWhiteSpace(accountCode) ? null
                : (int.TryParse(accountCode, out accountID) ? accounts.FirstOrDefault(a => a.AccountID == accountID) : null)
                  ?? accounts.FirstOrDefault(a => SameText(a.AccountCode, accountCode));
        }

        /// <summary>Removes the transactions with their journals.</summary>
        private void Remove(params DOFixedAssetTransaction[] transactions)
        {
            foreach (DOFixedAssetTransaction transaction in transactions)
            {
                Transactions.RemoveAll(t => t.FixedAssetTransactionID == transaction.FixedAssetTransactionID);
                if (transaction.AuditNum != 0)
                    _server.Store.Table<DOFinJournal>().RemoveAll(j => j.AuditNum == transaction.AuditNum);
            }
        }

        /// <summary>
        /// Undoes the transaction: a month's depreciation with the later months of that depreciation (the months are
        /// processed again next time), an addition or revaluation by its amount.
        /// </summary>
        public void ReverseAndDeleteTransactions(DOFixedAssetTransaction transaction)
        {
            DOFixedAsset asset = Assets.FirstOrDefault(a => a.AssetID == transaction.AssetID) ?? new DOFixedAsset { AssetID = transaction.AssetID, AssetDepreciations = new List<DOAssetDepreciation>() };
            if (transaction.TransactionType == AssetTransactionType.Depreciation)
            {
                DOAssetDepreciation assetDep = asset.AssetDepreciations.First(d => d.Depreciation.LookupID == transaction.DepreciationID);
                var reversed = Transactions.Where(t => t.AssetID == asset.AssetID && t.DepreciationID == transaction.DepreciationID
                                                       && t.TransactionType == AssetTransactionType.Depreciation && t.CreatedDate >= transaction.CreatedDate).ToArray();
                foreach (DOFixedAssetTransaction month in reversed)
                {
                    assetDep.CurrentYearDepreciation -= month.Amount;
                    assetDep.CurrentBookValue += month.Amount;
                }
                assetDep.DepLastProcessed = transaction.CreatedDate.AddDays(1 - transaction.CreatedDate.Day).AddDays(-1);
                Remove(reversed);
                return;
            }
            var same = Transactions.Where(t => t.FixedAssetTransactionID == transaction.FixedAssetTransactionID
                                               || (transaction.AuditNum != 0 && t.AssetID == asset.AssetID && t.AuditNum == transaction.AuditNum)).ToArray();
            if (transaction.TransactionType == AssetTransactionType.Addition || transaction.TransactionType == AssetTransactionType.Revaluation)
            {
                double amount = Transactions.Where(t => t.FixedAssetTransactionID == transaction.FixedAssetTransactionID).Select(t => t.Amount).FirstOrDefault();
                asset.PurchaseValue -= amount;
                foreach (DOAssetDepreciation assetDep in asset.AssetDepreciations)
                    assetDep.CurrentBookValue -= amount;
            }
            Remove(same);
        }
    }
}
