/*
 * Holds the per-instance backing state and the cached property-change arguments for a ribbon menu
 * view model made of report lists, edit-permission flags, a demonstration-company flag and tax
 * label strings. Each PropertyChangedEventArgs is built once per type by
 * ObservableHelper.CreateArgs from a lambda naming a property of this class, so notifications for
 * that property can reuse one instance. The MEF NonShared creation policy makes every import get
 * its own instance, so these fields are never shared between views, while the static arguments are
 * shared by all instances.
 */
using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System;
using Infusion.BusinessUtilities;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("RibbonMenuViewModel")]
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        /// <summary>
        /// Report lists start null because no initializer runs here; anything reading the matching
        /// property before a list is assigned gets null, not an empty collection.
        /// </summary>
        private ObservableCollection<DOReport> _customerReports;
        /// <summary>
        /// The lambda ties the cached arguments to the property symbol, so renaming CustomerReports
        /// is checked by the compiler instead of silently breaking a string-keyed notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _customerReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CustomerReports);

        private ObservableCollection<DOReport> _customerSalesAnalysisReports;
        public static readonly PropertyChangedEventArgs _customerSalesAnalysisReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CustomerSalesAnalysisReports);

        /// <summary>
        /// No backing field for CanEditStaff is declared alongside this argument; only the
        /// notification arguments for it live here.
        /// </summary>
        public static readonly PropertyChangedEventArgs _canEditStaffEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditStaff);
        /// <summary>
        /// Staff and fixed-asset lists use ObservableCollectionWrapper while customer, product,
        /// financial and cashbook lists use plain ObservableCollection, so code that assigns these
        /// fields must supply the declared type for each one.
        /// </summary>
        private ObservableCollectionWrapper<DOReport> _staffReports;
        public static readonly PropertyChangedEventArgs _staffReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.StaffReports);

        private ObservableCollectionWrapper<DOReportFavouriteContext> _staffFavouriteReports;
        public static readonly PropertyChangedEventArgs _staffFavouriteReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.StaffFavouriteReports);



        public static readonly PropertyChangedEventArgs _canEditAssetEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditAsset);

        private ObservableCollectionWrapper<DOReport> _fixedAssetReports;
        public static readonly PropertyChangedEventArgs _fixedAssetReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetReports);
        /// <summary>
        /// The property-change arguments come from the FixedAssetFavouriteReports property named in
        /// the lambda, not from this field's spelling, so the field name does not affect the
        /// notification.
        /// </summary>
        private ObservableCollectionWrapper<DOReportFavouriteContext> _fixedAssetFavoriteReports;
        public static readonly PropertyChangedEventArgs _fixedAssetFavoriteReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetFavouriteReports);

        private ObservableCollectionWrapper<DOReport> _fixedAssetRecReports;
        public static readonly PropertyChangedEventArgs _fixedAssetRecReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetRecReports);

        private ObservableCollection<DOReport> _productReports;
        public static readonly PropertyChangedEventArgs _productReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ProductReports);

        public static readonly PropertyChangedEventArgs _canEditProductEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditProduct);

        private ObservableCollection<DOReport> _productStocktakeReports;
        public static readonly PropertyChangedEventArgs _productStocktakeReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ProductStocktakeReports);

        /// <summary>
        /// The explicit false matches the default for bool, so IsDemonstrationCompany reads false
        /// until something sets it.
        /// </summary>
        private bool _isDemonstrationCompany = false;
        public static readonly PropertyChangedEventArgs _isDemonstrationCompanyEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.IsDemonstrationCompany);


        private ObservableCollection<DOReport> _financialReportsOther;
        public static readonly PropertyChangedEventArgs _financialReportsOtherEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsOther);

        private ObservableCollection<DOReport> _financialReportsBalSheets;
        public static readonly PropertyChangedEventArgs _financialReportsBalSheetsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsBalSheets);

        private ObservableCollection<DOReport> _financialReportsProfitLoss;
        public static readonly PropertyChangedEventArgs _financialReportsProfitLossEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsProfitLoss);

        /// <summary>
        /// The three tax strings are independent fields with no initializer, so each stays null
        /// until it is assigned separately.
        /// </summary>
        private string _reportsTaxName;
        public static readonly PropertyChangedEventArgs _reportsTaxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ReportsTaxName);

        private string _closeTaxName;
        public static readonly PropertyChangedEventArgs _closeTaxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CloseTaxName);

        private string _taxName;
        public static readonly PropertyChangedEventArgs _taxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.TaxName);

        /// <summary>
        /// Static initializers run in textual order, but each argument here depends only on its own
        /// lambda, so putting the argument before its field has no effect.
        /// </summary>
        public static readonly PropertyChangedEventArgs _canEditFinAccountEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditFinAccount);
        private bool _canEditFinAccount = false;

        public static readonly PropertyChangedEventArgs _cashbookReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CashbookReports);
        private ObservableCollection<DOReport> _cashbookReports;

        public static readonly PropertyChangedEventArgs _cashbookGstReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CashbookGstReports);
        private ObservableCollection<DOReport> _cashbookGstReports;

        public static readonly PropertyChangedEventArgs _canEditJournalBatchEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditJournalBatch);
        /// <summary>
        /// Like the other flags set to false, journal batch editing starts disabled on every new
        /// instance until it is granted.
        /// </summary>
        private bool _canEditJournalBatch = false;

    }
}
