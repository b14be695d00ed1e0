/*
 * Tests drive the fixed-asset view models and the client fixed-asset helper against an in-memory
 * server store, then check the stored rows, journals and messages they leave behind. Each test
 * class gets a fresh `TestSession`. The constructor of `FixedAssetsTests` seeds a financial year
 * starting 1 April 2026, two depreciation groups, a three-level set of asset types, GL accounts
 * and one asset, A1. Tests add further assets through `AddAsset` and read results back through
 * `Stored`. Queued dialog answers in `MessageBox.Answers` steer confirmations, and
 * `MessageBox.Shown` records every message raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class FixedAssetsTests : TestSession
    {
        /// <summary>
        /// Codes stored in `DepreciationType`: 1 is straight line, where each month takes purchase
        /// value × rate / 12; 2 is diminishing value, where each month takes rate / 12 of the
        /// current book value.
        /// </summary>
        private const int StraightLine = 1, DiminishingValue = 2;
        /// <summary>
        /// Every seeded depreciation was last processed at the end of the previous financial year,
        /// so the first processing run starts with April 2026.
        /// </summary>
        private static readonly DateTime YearStart = new DateTime(2026, 4, 1), LastYearEnd = new DateTime(2026, 3, 31);

        /// <summary>
        /// Depreciation group 1 is active and marked as system. Its asset rows move when
        /// depreciation is processed, and `EditDepreciation` finds the tax group by being the only
        /// one not marked as system.
        /// </summary>
        private readonly DOLookupExternal _accounting = new DOLookupExternal { LookupID = 1, Collection = LookupExternal.Depreciation, Description = "Accounting", IsSystem = true, IsActive = true };
        /// <summary>
        /// Depreciation group 2 is inactive, so its rows keep their 900 book value through
        /// processing, as the processing test checks.
        /// </summary>
        private readonly DOLookupExternal _tax = new DOLookupExternal { LookupID = 2, Collection = LookupExternal.Depreciation, Description = "Tax", IsActive = false };

        /// <summary>
        /// Seeds the store for every test: sets the financial year start, replaces the depreciation
        /// lookups with the two groups, then adds three types. Vehicles (1) carries the gain, loss
        /// and adjustment codes and a 25% diminishing-value rate. Cars (2) is its child and has a
        /// depreciation entry with no rate. Plant (3) has no codes at all. It then adds A1 and
        /// gives Vehicles its asset, accumulated-depreciation and expense codes.
        /// </summary>
        public FixedAssetsTests()
        {
            Server.Store.Table<DOApplicationSettingContext>().Single().System_FinancialYear = YearStart;
            Server.Store.Table<DOLookupExternal>().Clear();
            Server.Store.Table<DOLookupExternal>().AddRange(new[] { _accounting, _tax });
            Server.Store.Table<DOFixedAssetType>().AddRange(new[]
            {
                new DOFixedAssetType { FixedAssetTypeID = 1, Description = "Vehicles", GainGLID = "410", LossGLID = "420", AdjustGLID = "430",
                    AssetTypeDepreciations = new List<DOFixedAssetTypeDepreciation> { new DOFixedAssetTypeDepreciation { LookupExternalID = 1, DepreciationRate = 0.25, DepreciationType = DiminishingValue } } },
                new DOFixedAssetType { FixedAssetTypeID = 2, ParentID = 1, Description = "Cars",
                    AssetTypeDepreciations = new List<DOFixedAssetTypeDepreciation> { new DOFixedAssetTypeDepreciation { LookupExternalID = 1 } } },
                new DOFixedAssetType { FixedAssetTypeID = 3, Description = "Plant" }
            });
            AddAsset("A1", 1, 1200, StraightLine, 0.12, 1056);
            Server.Store.Table<DOFixedAssetType>()[0].AssetGLID = "150";
            Server.Store.Table<DOFixedAssetType>()[0].AccumDepGLID = "160";
            Server.Store.Table<DOFixedAssetType>()[0].ExpenseDepGLID = "610";
            // Each GL code used above gets an account whose `AccountID` equals the number the code
            // names. Posting tests remove some of these accounts to make the codes point at
            // nothing.
            foreach (int code in new[] { 150, 160, 410, 420, 430, 610 })
                Server.Store.Table<Infusion.DataObjects.Financials.DOFinAccountGL>().Add(new Infusion.DataObjects.Financials.DOFinAccountGL { AccountID = code, AccountCode = code.ToString() });
        }

        /// <summary>
        /// Adds an unsold asset bought on 10 April 2025 in department 10, with an accounting row
        /// and a tax row. Accumulated depreciation is derived as purchase minus book value, so A1
        /// (1200, book 1056) starts with 144 accumulated. `AssetID` is the table count plus one, so
        /// IDs stay distinct only while assets are only added.
        /// </summary>
        private DOFixedAsset AddAsset(string code, int typeID, double purchaseValue, int method, double rate, double bookValue)
        {
            var asset = new DOFixedAsset
            {
                AssetID = Server.Store.Table<DOFixedAsset>().Count + 1, AssetCode = code, AssetTypeID = typeID, DepartmentID = 10,
                PurchaseDate = new DateTime(2025, 4, 10), PurchaseValue = purchaseValue, SoldDate = GlobalConstants.MinimumDate,
                AssetDepreciations = new List<DOAssetDepreciation>
                {
                    new DOAssetDepreciation { Depreciation = _accounting, DepreciationType = method, DepreciationRate = rate, CurrentBookValue = bookValue, AccumulatedDepreciation = purchaseValue - bookValue, DepLastProcessed = LastYearEnd },
                    new DOAssetDepreciation { Depreciation = _tax, DepreciationType = DiminishingValue, DepreciationRate = 0.3, CurrentBookValue = 900, DepLastProcessed = LastYearEnd }
                }
            };
            Server.Store.Table<DOFixedAsset>().Add(asset);
            return asset;
        }

        /// <summary>
        /// Reads an asset back from the store by code; `Single` throws unless exactly one asset has
        /// that code, so tests use distinct codes.
        /// </summary>
        private DOFixedAsset Stored(string code)
        {
            return Server.Store.Table<DOFixedAsset>().Single(a => a.AssetCode == code);
        }

        /// <summary>
        /// Loads a type through the client helper's full type list, so the view model receives the
        /// type as a screen would, including its depreciation entries.
        /// </summary>
        private DOFixedAssetType TypeFromServer(int id)
        {
            return new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false).Single(t => t.FixedAssetTypeID == id);
        }

        [Fact]
        public void SwapDepartment_MovesTheAssetsOfTheFilter_AfterAYes()
        {
            AddAsset("A2", 2, 500, StraightLine, 0.1, 500);
            Server.Store.Table<DOLookupExternal>().AddRange(new[]
            {
                new DOLookupExternal { LookupID = 10, Collection = LookupExternal.ltCostCentre, Description = "Sales", IsActive = true },
                new DOLookupExternal { LookupID = 11, Collection = LookupExternal.ltCostCentre, Description = "Closed", IsActive = false }
            });
            var vm = new AssetSwapDepartmentViewModel();
            Assert.Equal("Accounting Book Value", vm.AccountingDescription);
            Assert.Equal(new[] { "Sales" }, vm.AssetDepartments.Select(d => d.Description));
            Assert.False(vm.ProcessCommand.CanExecute(null));

            vm.SelectedSourceDepartmentID = 10;
            vm.SelectedAssetTypeID = 1;
            vm.SelectedDestinationDepartmentID = 30;
            Run(vm, vm.PreviewCommand);
            Assert.Equal(new[] { "A1" }, vm.Assets.Select(a => a.AssetCode));

            // A "No" to the confirmation leaves A1 in department 10. The second run, with no
            // answer queued, moves A1 to 30 and leaves A2 in 10.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Run(vm, vm.ProcessCommand);
            Assert.Equal(10, Stored("A1").DepartmentID);

            Run(vm, vm.ProcessCommand);
            Assert.Equal(new[] { 30, 10 }, new[] { Stored("A1").DepartmentID, Stored("A2").DepartmentID });
            Assert.Equal("The Fixed Asset departments have been swapped successfully.", MessageBox.Shown.Last());
        }

        [Fact]
        public void SellAsset_DepreciatesUpToTheSaleDate_ThenSellsAtALoss()
        {
            // Setting the sale date depreciates A1 from April to June at 12 a month (1200 × 0.12 /
            // 12), giving 1056 − 36 = 1020. Selling for 1000 is below that book value, so the sale
            // is a loss of 20.
            var vm = new SellAssetViewModel { EntityResult = new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode("A1") };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            vm.Value.DataValue = 1000;

            // At this point exactly one message has been shown: the warning that the asset is not
            // yet fully depreciated.
            Assert.StartsWith("The selected Asset has not been fully Depreciated", MessageBox.Shown.Single());
            Assert.Equal(1020, vm.CurrentSaleValue.BookValue);
            Assert.Equal("Loss On Sale", vm.LossGainText);

            Run(vm, vm.SellAssetCommand);

            Assert.Equal(new DateTime(2026, 6, 15), Stored("A1").SoldDate);
            Assert.Equal("The Asset has been sold.", MessageBox.Shown.Last());
            Assert.Null(vm.CurrentAsset);
            // `DepreciationID` 1 picks out the accounting group's sale record.
            DOFixedAssetTransaction sale = Server.Store.Table<DOFixedAssetTransaction>().Single(t => t.TransactionType == AssetTransactionType.Sale && t.DepreciationID == 1);
            Assert.Equal("Sold for 1000.00, book value 1020.00: loss on sale 20.00", sale.Detail);
            var journals = Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>().Where(j => j.AuditNum == sale.AuditNum);
            // The sale journal balances. The adjustment account (430) takes the price, 1000.
            // Accumulated depreciation (160) is cleared by 144 + 36 = 180. The asset account (150)
            // is cleared by −1200. The loss account (420) takes 20. Together: 1000 + 180 − 1200 +
            // 20 = 0.
            Assert.Equal(new[] { 1000d, 180d, -1200d, 20d }, new[] { 430, 160, 150, 420 }.Select(a => journals.Single(j => j.AccountID == a).Amount));
        }

        [Fact]
        public void SellAsset_RefusesAnAssetAlreadySold()
        {
            // Marking A1 sold before loading it makes the view model refuse it on load, with one
            // message and no current asset.
            Stored("A1").SoldDate = new DateTime(2026, 5, 1);
            var vm = new SellAssetViewModel { EntityCode = "A1" };

            Assert.Equal("The selected Asset has already been sold.", MessageBox.Shown.Single());
            Assert.Null(vm.CurrentAsset);
        }

        /// <summary>
        /// Loading a sellable asset and then a sold one must not leave the first asset selected:
        /// the current asset clears and selling is disabled.
        /// </summary>
        [Fact]
        public void SellAsset_AnAssetThenASoldOne_LeavesNothingToSell()
        {
            AddAsset("SOLD", 1, 1200, StraightLine, 0.12, 1056).SoldDate = new DateTime(2026, 5, 1);
            var vm = new SellAssetViewModel { EntityCode = "A1" };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            vm.Value.DataValue = 1000;

            vm.EntityResult = Session.CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode("SOLD");

            Assert.Equal("The selected Asset has already been sold.", MessageBox.Shown.Last());
            Assert.Null(vm.CurrentAsset);
            Assert.False(vm.SellAssetCommand.CanExecute(null));
        }

        [Fact]
        public void SellAsset_LockedByAnotherUser_IsNotTaken()
        {
            // Another user holds the lock on A1. After B2 has been loaded, switching to A1 leaves
            // nothing selected and selling disabled.
            HoldLockAsAnotherUser(typeof(DOFixedAsset).FullName, "A1");
            AddAsset("B2", 1, 1200, StraightLine, 0.12, 1056);
            var vm = new SellAssetViewModel { EntityResult = Session.CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode("B2") };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            vm.Value.DataValue = 1000;

            vm.EntityResult = Session.CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode("A1");

            Assert.Null(vm.CurrentAsset);
            Assert.False(vm.SellAssetCommand.CanExecute(null));
        }

        [Fact]
        public void SellAsset_ANegativeValue_CannotBeSold()
        {
            // The value is first set to 1000, so the command is disabled by the later −5 and not
            // by a value that was never entered.
            var vm = new SellAssetViewModel { EntityCode = "A1" };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            vm.Value.DataValue = 1000;
            vm.Value.DataValue = -5;

            Assert.False(vm.SellAssetCommand.CanExecute(null));
        }

        [Fact]
        public void IncreaseAssetValue_OfAnAssetLockedByAnother_DropsTheAsset()
        {
            // With A1 locked by another user, the increase screen drops the asset and locks the
            // value field.
            HoldLockAsAnotherUser(typeof(DOFixedAsset).FullName, "A1");
            var vm = new IncreaseAssetValueViewModel();

            vm.EntityCode = "A1";

            Assert.Null(vm.CurrentAsset);
            Assert.False(vm.Value.IsEditable);
        }

        [Fact]
        public void SellAsset_NeedsTheGainAndLossAccountsOfTheAssetsTypeOrAParentType()
        {
            // CAR's type (Cars) has no gain or loss codes of its own, but its parent Vehicles has
            // them, so CAR loads. PUMP's type (Plant) has none and has no parent, so it is
            // refused. `Single` proves CAR raised no message.
            AddAsset("CAR", 2, 800, StraightLine, 0.1, 800);
            AddAsset("PUMP", 3, 800, StraightLine, 0.1, 800);

            Assert.NotNull(new SellAssetViewModel { EntityCode = "CAR" }.CurrentAsset);
            Assert.Null(new SellAssetViewModel { EntityCode = "PUMP" }.CurrentAsset);
            Assert.Equal("Please ensure the Gain and Loss on Sale accounts of this Asset's type have been set up.", MessageBox.Shown.Single());
        }

        [Fact]
        public void SellAsset_NeedsAnAccountForEachCodeItPostsTo()
        {
            // Tools has gain, loss, adjustment and accumulated-depreciation codes but no asset
            // code, so an asset of that type cannot be loaded for sale.
            Server.Store.Table<DOFixedAssetType>().Add(new DOFixedAssetType { FixedAssetTypeID = 4, Description = "Tools", GainGLID = "410", LossGLID = "420", AdjustGLID = "430", AccumDepGLID = "160" });
            AddAsset("TOOL01", 4, 1000, StraightLine, 0.1, 550);

            Assert.Null(new SellAssetViewModel { EntityCode = "TOOL01" }.CurrentAsset);
            Assert.Equal("Please ensure the Asset, Accumulated Depreciation and Adjustment accounts of this Asset's type have been set up.", MessageBox.Shown.Single());
        }

        /// <summary>The process-depreciation screen builds its months with CollectionViewSource (PresentationFramework): this is its job's call, whose error the screen logs (followed through the code).</summary>
        [Fact]
        public void AssetPostings_ToACodeWhoseAccountIsGone_AreRefused_AndJournalNothing()
        {
            // Removing account 410 leaves Vehicles' gain code pointing at nothing, and loading A1
            // for sale is refused with this message.
            var accounts = Server.Store.Table<Infusion.DataObjects.Financials.DOFinAccountGL>();
            const string missing = "Please ensure the Asset, Accumulated Depreciation and Adjustment accounts of this Asset's type have been set up.";
            accounts.RemoveAll(a => a.AccountID == 410);
            Assert.Null(new SellAssetViewModel { EntityCode = "A1" }.CurrentAsset);
            Assert.Equal(missing, MessageBox.Shown.Single());

            // With account 160 also gone, a depreciation run to 30 April throws before anything
            // changes: A1 keeps its 1056 book value and no journal is written.
            accounts.RemoveAll(a => a.AccountID == 160);
            var refused = Assert.Throws<Infusion.CommonUtilities.Exceptions.ValidationException>(() => new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.ProcessDepreciation(new DateTime(2026, 4, 30)));
            Assert.Equal(missing, refused.Message);
            Assert.Equal(1056, Stored("A1").AssetDepreciations[0].CurrentBookValue);
            Assert.Empty(Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>());

            // A type that names none of its codes keeps its assets out of the ledger: they depreciate, journaling nothing.
            Server.Store.Table<DOFixedAsset>().Single().AssetTypeID = 3;
            // With A1 now of type Plant, the same run succeeds: one month of 12 brings 1056 to
            // 1044, and still no journal is written.
            new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.ProcessDepreciation(new DateTime(2026, 4, 30));
            Assert.Equal(1044, Stored("A1").AssetDepreciations[0].CurrentBookValue);
            Assert.Empty(Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>());
        }

        [Fact]
        public void ProcessingDepreciation_MovesEachUnsoldAssetByItsOwnMethodAndRate_InActiveGroupsOnly()
        {
            // DV diminishes by 2% a month (0.24 / 12): 1000 × 0.98³ = 941.19 after April to June.
            // END takes 12 from 15 and then stops at 0 instead of going negative. SOLD, sold in
            // January, stays at 1056.
            AddAsset("DV", 1, 1000, DiminishingValue, 0.24, 1000);
            AddAsset("END", 1, 1200, StraightLine, 0.12, 15);
            AddAsset("SOLD", 1, 1200, StraightLine, 0.12, 1056).SoldDate = new DateTime(2026, 1, 1);

            // Setting a sale date on one asset processes every asset up to the end of that month,
            // 30 June. The same date is also stored as the application's last-processed date.
            var vm = new SellAssetViewModel { EntityCode = "A1" };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);

            Assert.Equal(new[] { 1020, 941.19, 0, 1056 }, new[] { "A1", "DV", "END", "SOLD" }.Select(c => Math.Round(Stored(c).AssetDepreciations[0].CurrentBookValue, 2)));
            // `CurrentYearDepreciation` counts only the months processed in this financial year: 3
            // × 12 = 36, not the earlier 144.
            Assert.Equal(36, Stored("A1").AssetDepreciations[0].CurrentYearDepreciation);
            Assert.Equal(new DateTime(2026, 6, 30), Stored("A1").AssetDepreciations[0].DepLastProcessed);
            Assert.Equal(900, Stored("A1").AssetDepreciations[1].CurrentBookValue);
            Assert.Equal(new DateTime(2026, 6, 30), Server.Store.Table<DOApplicationSettingContext>().Single().FixedAsset_DepreciationLastProcessed);
        }

        [Fact]
        public void GLCodes_OfATypeAtALocation_CloseWithTheCodesEntered()
        {
            // Adding a location gives type 1 exactly one type-location entry, which `Single`
            // relies on.
            Server.Store.Table<DOFixedAssetLocation>().Add(new DOFixedAssetLocation { FixedAssetLocationID = 5, Description = "Depot" });
            DOFixedAssetTypeLoc typeLocation = new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypeLocations(1).Single();
            var vm = new FixedAssetGLCodeViewModel { CurrentGLCode = typeLocation, DisplayName = "Edit G/L Codes", AssetLocationDescription = typeLocation.Description };
            Assert.True(vm.IsTypeLoc);

            vm.AssetGLID.DataValue = "150";
            vm.ExpenseDepGLID.DataValue = "610";

            // Saving with the two entered codes returns true and writes them onto the
            // type-location, while its description stays "Depot".
            Assert.Equal(true, Run(vm, vm.SaveCommand));
            Assert.Equal(new[] { "Depot", "150", "610" }, new[] { typeLocation.Description, typeLocation.AssetGLID, typeLocation.ExpenseDepGLID });
        }

        [Fact]
        public void AssetDepreciation_KeepsTheRateWithinAHundredPercent_AndDepreciationWithinThePurchaseValue()
        {
            DOFixedAsset asset = Stored("A1");
            // A1's own values break no rule at first. A rate of 1.5 exceeds 100%, and 1300
            // accumulated exceeds the 1200 purchase value. `Distinct` is used because the same
            // rule can be reported more than once.
            var vm = new AssetDepreciationViewModel { CurrentAsset = asset, CurrentDepreciation = asset.AssetDepreciations[0], CurrentViewMode = ViewMode.AddNew };
            Assert.Empty(vm.GetBrokenRules());

            vm.DepRate = 1.5;
            vm.AccumulatedDepreciation = 1300;

            Assert.Equal(new[] { "Depreciation must be with 0% and 100%.", "Depreciation cannot be greater than the purchase value." },
                vm.GetBrokenRules().Select(r => r.Description).Distinct());
        }

        [Fact]
        public void AssetDepreciation_TakesTheRateOfTheTypeOrItsNearestParentWithOne_AndMonthsFromThePurchase()
        {
            DOFixedAsset asset = Stored("A1");
            var vm = new AssetDepreciationViewModel { CurrentAsset = asset, CurrentDepreciation = asset.AssetDepreciations[0], CurrentViewMode = ViewMode.AddNew };

            // Cars' depreciation entry has no rate, so the view model takes the 25%
            // diminishing-value rate of its parent, Vehicles.
            vm.FixedAssetType = TypeFromServer(2);
            // Months run from the purchase month to the financial year end, 31 March 2027. June
            // 2026 to March 2027 is 10 month-ends.
            vm.PurchaseDate = new DateTime(2026, 6, 10);

            Assert.Equal(0.25, vm.DepRate);
            Assert.Equal(DiminishingValue, vm.CurrentDepreciation.DepreciationType);
            Assert.Equal(new[] { new DateTime(2026, 6, 30), new DateTime(2027, 3, 31) }, new[] { vm.Months.First(), vm.Months.Last() });
            Assert.Equal(10, vm.Months.Count);
        }

        [Fact]
        public void EditDepreciation_NeedsAUniqueNameOfLetters_AndAsksBeforeDeactivating()
        {
            // The group is made active first so that unticking it raises the deactivation
            // question.
            var tax = new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.GetDepreciations().Single(d => !d.IsSystem);
            tax.IsActive = true;
            var vm = new EditDepreciationViewModel { CurrentDepreciation = tax };

            // "accounting" clashes with "Accounting" regardless of case. "Tax 2" breaks the
            // letters-only rule through its space and digit. "Taxation" passes both rules.
            vm.Description.DataValue = "accounting";
            Assert.Equal("Description must be unique.", vm.Description.GetBrokenRules().Single().Description);
            vm.Description.DataValue = "Tax 2";
            Assert.Equal("Only Alphabet Letters are valid.", vm.Description.GetBrokenRules().Single().Description);
            Assert.False(vm.OKCommand.CanExecute(null));
            vm.Description.DataValue = "Taxation";
            Assert.True(vm.OKCommand.CanExecute(null));

            // Answering "No" puts the checkbox back to active.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            vm.IsActive.DataValue = false;
            Assert.True(vm.IsActive.DataValue);
            Assert.StartsWith("Deactivating this Depreciation Group", MessageBox.Shown.Single());
        }

        [Fact]
        public void Depreciation_RecordsEachMonthOnTheAssetsTransactions_AndReversingAMonthUndoesItAndTheLaterOnes()
        {
            // Loading A1 for sale with a June date processes April, May and June, recording a 12
            // transaction for each month. Expense (610) totals +36 and accumulated depreciation
            // (160) totals −36.
            new SellAssetViewModel { EntityCode = "A1" }.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            var vm = new AssetTransactionViewModel { CurrentAsset = Stored("A1"), CurrentViewMode = ViewMode.Edit };
            vm.SelectedDepreciation = Stored("A1").AssetDepreciations[0];
            vm.ShowAll = true;

            Assert.Equal(new[] { 12d, 12d, 12d }, vm.AssetTransactions.Select(t => t.Amount));
            Assert.All(vm.AssetTransactions, t => Assert.Equal(AssetTransactionType.Depreciation, t.TransactionType));
            var journals = Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>();
            Assert.Equal(new[] { 36d, -36d }, new[] { 610, 160 }.Select(a => journals.Where(j => j.AccountID == a).Sum(j => j.Amount)));

            // Reversing the May transaction also removes June's, leaving April only. Book value
            // returns to 1056 − 12 = 1044, last processed goes back to 30 April, and expense nets
            // to 12.
            vm.SelectedTransaction = vm.AssetTransactions[1];
            Run(vm, vm.ReverseTransactionCommand);

            Assert.Single(vm.AssetTransactions);
            Assert.Equal(1044, Stored("A1").AssetDepreciations[0].CurrentBookValue);
            Assert.Equal(new DateTime(2026, 4, 30), Stored("A1").AssetDepreciations[0].DepLastProcessed);
            Assert.Equal(12, journals.Where(j => j.AccountID == 610).Sum(j => j.Amount));
        }

        /// <summary>The increase screen locks its asset through a Dispatcher overload Mono lacks (followed through the code): this is its call; the reversal runs through the transactions tab.</summary>
        [Fact]
        public void IncreaseValue_RecordsAnAdditionOnEachDepreciation_JournaledFromTheAdjustmentAccount_AndReversingTakesItBack()
        {
            // The increase is dated 11 April 2026. It writes one Addition of 300 for each
            // depreciation group, accounting (1) and tax (2), but a single journal: +300 to the
            // asset account (150) and −300 to the adjustment account (430).
            new EnterDateViewModel().CurrentClientHelper.ClientFixedAsset.IncreaseAssetValue(1, 300, YearStart.AddDays(10), string.Empty, "A1");

            var added = Server.Store.Table<DOFixedAssetTransaction>();
            Assert.Equal(new[] { 1, 2 }, added.Select(t => t.DepreciationID));
            Assert.All(added, t => Assert.Equal(new object[] { AssetTransactionType.Addition, 300d }, new object[] { t.TransactionType, t.Amount }));
            var journals = Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>();
            Assert.Equal(new[] { 300d, -300d }, new[] { 150, 430 }.Select(a => journals.Single(j => j.AccountID == a).Amount));

            // Reversing the accounting group's addition restores purchase value and book value. It
            // also removes the tax group's addition and every journal, since both tables end up
            // empty.
            var transactions = new AssetTransactionViewModel { CurrentAsset = Stored("A1"), CurrentViewMode = ViewMode.Edit };
            transactions.SelectedDepreciation = Stored("A1").AssetDepreciations[0];
            transactions.ShowAll = true;
            transactions.SelectedTransaction = transactions.AssetTransactions.Single();
            Run(transactions, transactions.ReverseTransactionCommand);

            Assert.Equal(new[] { 1200d, 1056d }, new[] { Stored("A1").PurchaseValue, Stored("A1").AssetDepreciations[0].CurrentBookValue });
            Assert.Empty(added);
            Assert.Empty(journals);
        }

        /// <summary>The GL-codes screen keeps each code as the account's ID.</summary>
        [Fact]
        public void SellAsset_AtAGain_JournalsTheAccountsWhoseIDsTheTypeKeeps()
        {
            // The gain code is set to "7", which matches account 7's ID and not its code "4100".
            // Account 150's code is changed to "1500" while the asset code stays "150". The
            // journal still lands on AccountIDs 150 and 7, so codes are looked up by ID.
            var accounts = Server.Store.Table<Infusion.DataObjects.Financials.DOFinAccountGL>();
            accounts.Add(new Infusion.DataObjects.Financials.DOFinAccountGL { AccountID = 7, AccountCode = "4100" });
            accounts.Single(a => a.AccountID == 150).AccountCode = "1500";
            Server.Store.Table<DOFixedAssetType>()[0].GainGLID = "7";
            var vm = new SellAssetViewModel { EntityCode = "A1" };
            vm.DateOfSale.DataValue = new DateTime(2026, 6, 15);
            // Selling for 1100 against the 1020 book value is a gain of 80, credited as −80 to
            // account 7.
            vm.Value.DataValue = 1100;

            Run(vm, vm.SellAssetCommand);

            var journals = Server.Store.Table<Infusion.DataObjects.Financials.DOFinJournal>().Where(j => j.AuditNum == Server.Store.Table<DOFixedAssetTransaction>().Last().AuditNum);
            Assert.Equal(new[] { -1200d, -80d }, new[] { 150, 7 }.Select(a => journals.Single(j => j.AccountID == a).Amount));
        }
    }

    public class AssetTransactionsTests : TestSession
    {
        /// <summary>
        /// Stores the given transactions and opens the screen on asset 1 with group lookup 3
        /// selected, showing all transactions. The asset itself is not in the store; only its ID is
        /// used to match transactions.
        /// </summary>
        private AssetTransactionViewModel Transactions(params DOFixedAssetTransaction[] transactions)
        {
            Server.Store.Table<DOFixedAssetTransaction>().AddRange(transactions);
            var vm = new AssetTransactionViewModel
            {
                CurrentAsset = new DOFixedAsset { AssetID = 1, AssetCode = "VAN" },
                CurrentViewMode = ViewMode.Edit
            };
            // The group is matched through `Depreciation.LookupID` (3), not through
            // `AssetDepreciationID` (1): the listing test shows only the transaction with
            // `DepreciationID` 3.
            vm.SelectedDepreciation = new DOAssetDepreciation { AssetDepreciationID = 1, Depreciation = new DOLookupExternal { LookupID = 3 } };
            vm.ShowAll = true;
            return vm;
        }

        [Fact]
        public void AssetTransactions_ListTheAssetsTransactionsOfTheGroup()
        {
            // Only transaction 1 matches both the asset (1) and the group (3). Transaction 2 is in
            // group 4 and transaction 3 belongs to asset 2.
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

            // A sale cannot be reversed from this tab; the user is pointed to the asset's Reverse
            // Sale function and the sale stays.
            vm.SelectedTransaction = vm.AssetTransactions[1];
            Run(vm, vm.ReverseTransactionCommand);
            Assert.Equal("Please use the 'Reverse Sale' function on the main Asset to reverse a sale.", MessageBox.Shown.Last());

            // With no answer queued, the revaluation's reversal goes ahead. It is removed from
            // both the store and the listed transactions.
            vm.SelectedTransaction = vm.AssetTransactions[0];
            Run(vm, vm.ReverseTransactionCommand);
            Assert.Equal(new[] { "Sold" }, Server.Store.Table<DOFixedAssetTransaction>().Select(t => t.Detail));
            Assert.Equal(new[] { "Sold" }, vm.AssetTransactions.Select(t => t.Detail));
        }

        [Fact]
        public void ExportJournals_ExportsTheTransactionsNotExportedYet_OnceOnly()
        {
            // The transaction has no `JournalExportID` yet, which is what makes it eligible for
            // export.
            Server.Store.Table<DOFixedAssetTransaction>().Add(new DOFixedAssetTransaction { FixedAssetTransactionID = 1, AssetID = 1, CreatedDate = new DateTime(2025, 1, 5), Detail = "Purchase" });
            var vm = new AssetMngExportJournalsViewModel();
            vm.SelectedExportType = new DOLookupInternal { Collection = LookupInternal.FixedAssetExportType, Member = (int)JournalExportTypes.Infusion };

            // The first export creates one export record and stamps its ID on the transaction. The
            // second run finds nothing left and reports that.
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
            // A reconciliation already in the store with one user row is taken up by the new view
            // model instead of starting a new one.
            Server.Store.Table<DOFixedAssetReconciliation>().Add(new DOFixedAssetReconciliation { FixedAssetReconciliationID = 1, IsSingleUser = true });
            Server.Store.Table<DOFixedAssetRecUser>().Add(new DOFixedAssetRecUser { FixedAssetRecUserID = 1, FixedAssetReconciliationID = 1 });
            var vm = new AssetReconciliationViewModel();
            Assert.Equal(1, vm.CurrentReconciliation.FixedAssetReconciliationID);
            Assert.False(vm.CreateNewRec);

            // "No" keeps the reconciliation. The next cancel, with no answer queued, removes it
            // together with its user row.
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
