using System;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class FixedAssetLeftoversTests : TestSession
    {
        private AssetTransactionViewModel Transactions(params DOFixedAssetTransaction[] transactions)
        {
            Server.Store.Table<DOFixedAssetTransaction>().AddRange(transactions);
            var vm = new AssetTransactionViewModel
            {
                CurrentAsset = new DOFixedAsset { AssetID = 1, AssetCode = "VAN" },
                CurrentViewMode = ViewMode.Edit
            };
            vm.SelectedDepreciation = new DOAssetDepreciation { AssetDepreciationID = 1, Depreciation = new DOLookupExternal { LookupID = 3 } };
            vm.ShowAll = true;
            return vm;
        }

        [Fact]
        public void AssetTransactions_ListTheAssetsTransactionsOfTheGroup()
        {
            var vm = Transactions(
                new DOFixedAssetTransaction { FixedAssetTransactionID = 1, AssetID = 1, DepreciationID = 3, CreatedDate = new DateTime(2025, 1, 5), Detail = "Purchase" },
                new DOFixedAssetTransaction { FixedAssetTransactionID = 2, AssetID = 1, DepreciationID = 4, CreatedDate = new DateTime(2025, 1, 5), Detail = "Tax purchase" },
                new DOFixedAssetTransaction { FixedAssetTransactionID = 3, AssetID = 2, DepreciationID = 3, CreatedDate = new DateTime(2025, 1, 5), Detail = "Other asset" });

            Assert.Equal(new[] { "Purchase" }, vm.AssetTransactions.Select(t => t.Detail));
        }

        [Fact]
        public void ReverseTransaction_AfterAYes_RemovesIt_ASaleIsReversedOnTheAsset()
        {
            var vm = Transactions(
                new DOFixedAssetTransaction { FixedAssetTransactionID = 1, AssetID = 1, DepreciationID = 3, CreatedDate = new DateTime(2025, 1, 5), TransactionType = AssetTransactionType.Revaluation, Detail = "Revalued" },
                new DOFixedAssetTransaction { FixedAssetTransactionID = 2, AssetID = 1, DepreciationID = 3, CreatedDate = new DateTime(2025, 2, 5), TransactionType = AssetTransactionType.Sale, Detail = "Sold" });

            vm.SelectedTransaction = vm.AssetTransactions[1];
            Run(vm, vm.ReverseTransactionCommand);
            Assert.Equal("Please use the 'Reverse Sale' function on the main Asset to reverse a sale.", MessageBox.Shown.Last());

            vm.SelectedTransaction = vm.AssetTransactions[0];
            Run(vm, vm.ReverseTransactionCommand);
            Assert.Equal(new[] { "Sold" }, Server.Store.Table<DOFixedAssetTransaction>().Select(t => t.Detail));
            Assert.Equal(new[] { "Sold" }, vm.AssetTransactions.Select(t => t.Detail));
        }

        [Fact]
        public void ExportJournals_ExportsTheTransactionsNotExportedYet_OnceOnly()
        {
            Server.Store.Table<DOFixedAssetTransaction>().Add(new DOFixedAssetTransaction { FixedAssetTransactionID = 1, AssetID = 1, CreatedDate = new DateTime(2025, 1, 5), Detail = "Purchase" });
            var vm = new AssetMngExportJournalsViewModel();
            vm.SelectedExportType = new DOLookupInternal { Collection = LookupInternal.FixedAssetExportType, Member = (int)JournalExportTypes.Infusion };

            Run(vm, vm.ExportJournalsCommand);
            Assert.Equal("Journals Exported Successfully.", MessageBox.Shown.Last());
            var export = Server.Store.Table<DOFixedAssetJournalExport>().Single();
            Assert.Equal(export.JournalExportID, Server.Store.Table<DOFixedAssetTransaction>().Single().JournalExportID);

            Run(vm, vm.ExportJournalsCommand);
            Assert.Equal("There weren't any journals to export.", MessageBox.Shown.Last());
        }

        [Fact]
        public void Reconciliation_TakesUpTheOneInProgress_CancelAfterAYesDropsIt()
        {
            Server.Store.Table<DOFixedAssetReconciliation>().Add(new DOFixedAssetReconciliation { FixedAssetReconciliationID = 1, IsSingleUser = true });
            Server.Store.Table<DOFixedAssetRecUser>().Add(new DOFixedAssetRecUser { FixedAssetRecUserID = 1, FixedAssetReconciliationID = 1 });
            var vm = new AssetReconciliationViewModel();
            Assert.Equal(1, vm.CurrentReconciliation.FixedAssetReconciliationID);
            Assert.False(vm.CreateNewRec);

            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.CancelReconciliationCommand);
            Assert.Single(Server.Store.Table<DOFixedAssetReconciliation>());

            Run(vm, vm.CancelReconciliationCommand);
            Assert.Equal("Are you sure wish to cancel the entered Asset Reconciliation?", MessageBox.Shown.Last());
            Assert.Empty(Server.Store.Table<DOFixedAssetReconciliation>());
            Assert.Empty(Server.Store.Table<DOFixedAssetRecUser>());
        }
    }
}
