using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Commands;
using Infusion.ViewModels.Commands.SalesReport;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System;
using Infusion.CommonUtilities.WPF.ShellHelpers;
using Infusion.BusinessUtilities;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("RibbonMenuViewModel")]
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        private ObservableCollection<DOReport> _customerReports;
        public static readonly PropertyChangedEventArgs _customerReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CustomerReports);
        public ObservableCollection<DOReport> CustomerReports
        {
            get { return _customerReports; }
            set
            {
                _customerReports = value;
                NotifyPropertyChanged(_customerReportsEventArgs);
            }
        }

        private ObservableCollection<DOReport> _customerSalesAnalysisReports;
        public static readonly PropertyChangedEventArgs _customerSalesAnalysisReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CustomerSalesAnalysisReports);
        public ObservableCollection<DOReport> CustomerSalesAnalysisReports
        {
            get { return _customerSalesAnalysisReports; }
            set
            {
                _customerSalesAnalysisReports = value;
                NotifyPropertyChanged(_customerSalesAnalysisReportsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditStaffEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditStaff);
        public bool CanEditStaff
        {
            get { return SessionInfo.InfPrincipal.IsInRole(Permission.EditStaff); }
        }
        private ObservableCollectionWrapper<DOReport> _staffReports;
        public static readonly PropertyChangedEventArgs _staffReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.StaffReports);
        public ObservableCollectionWrapper<DOReport> StaffReports
        {
            get { return _staffReports; }
            set
            {
                _staffReports = value;
                NotifyPropertyChanged(_staffReportsEventArgs);
            }
        }

        private ObservableCollectionWrapper<DOReportFavouriteContext> _staffFavouriteReports;
        public static readonly PropertyChangedEventArgs _staffFavouriteReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.StaffFavouriteReports);
        public ObservableCollectionWrapper<DOReportFavouriteContext> StaffFavouriteReports
        {
            get { return _staffFavouriteReports; }
            set
            {
                _staffFavouriteReports = value;
                NotifyPropertyChanged(_staffFavouriteReportsEventArgs);
            }
        }



        public static readonly PropertyChangedEventArgs _canEditAssetEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditAsset);
        public bool CanEditAsset
        {
            get { return SessionInfo.InfPrincipal.IsInRole(Permission.EditFixedAssets); }
        }

        private ObservableCollectionWrapper<DOReport> _fixedAssetReports;
        public static readonly PropertyChangedEventArgs _fixedAssetReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetReports);
        public ObservableCollectionWrapper<DOReport> FixedAssetReports
        {
            get { return _fixedAssetReports; }
            set
            {
                _fixedAssetReports = value;
                NotifyPropertyChanged(_fixedAssetReportsEventArgs);
            }
        }
        private ObservableCollectionWrapper<DOReportFavouriteContext> _fixedAssetFavoriteReports;
        public static readonly PropertyChangedEventArgs _fixedAssetFavoriteReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetFavoriteReports);
        public ObservableCollectionWrapper<DOReportFavouriteContext> FixedAssetFavoriteReports
        {
            get { return _fixedAssetFavoriteReports; }
            set
            {
                _fixedAssetFavoriteReports = value;
                NotifyPropertyChanged(_fixedAssetFavoriteReportsEventArgs);
            }
        }

        private ObservableCollectionWrapper<DOReport> _fixedAssetRecReports;
        public static readonly PropertyChangedEventArgs _fixedAssetRecReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FixedAssetRecReports);
        public ObservableCollectionWrapper<DOReport> FixedAssetRecReports
        {
            get { return _fixedAssetRecReports; }
            set
            {
                _fixedAssetRecReports = value;
                NotifyPropertyChanged(_fixedAssetRecReportsEventArgs);
            }
        }

        private ObservableCollection<DOReport> _productReports;
        public static readonly PropertyChangedEventArgs _productReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ProductReports);
        public ObservableCollection<DOReport> ProductReports
        {
            get { return _productReports; }
            set
            {
                _productReports = value;
                NotifyPropertyChanged(_productReportsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditProductEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditProduct);
        public bool CanEditProduct
        {
            get { return SessionInfo.InfPrincipal.IsInRole(Permission.EditProducts); }
        }

        private ObservableCollection<DOReport> _productStocktakeReports;
        public static readonly PropertyChangedEventArgs _productStocktakeReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ProductStocktakeReports);
        public ObservableCollection<DOReport> ProductStocktakeReports
        {
            get { return _productStocktakeReports; }
            set
            {
                _productStocktakeReports = value;
                NotifyPropertyChanged(_productStocktakeReportsEventArgs);
            }
        }

        private bool _isDemonstrationCompany = false;
        public static readonly PropertyChangedEventArgs _isDemonstrationCompanyEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.IsDemonstrationCompany);
        public bool IsDemonstrationCompany { get { return _isDemonstrationCompany; } }


        private ObservableCollection<DOReport> _financialReportsOther;
        public static readonly PropertyChangedEventArgs _financialReportsOtherEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsOther);
        public ObservableCollection<DOReport> FinancialReportsOther
        {
            get { return _financialReportsOther; }
            set
            {
                _financialReportsOther = value;
                NotifyPropertyChanged(_financialReportsOtherEventArgs);
            }
        }

        private ObservableCollection<DOReport> _financialReportsBalSheets;
        public static readonly PropertyChangedEventArgs _financialReportsBalSheetsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsBalSheets);
        public ObservableCollection<DOReport> FinancialReportsBalSheets
        {
            get { return _financialReportsBalSheets; }
            set
            {
                _financialReportsBalSheets = value;
                NotifyPropertyChanged(_financialReportsBalSheetsEventArgs);
            }
        }

        private ObservableCollection<DOReport> _financialReportsProfitLoss;
        public static readonly PropertyChangedEventArgs _financialReportsProfitLossEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.FinancialReportsProfitLoss);
        public ObservableCollection<DOReport> FinancialReportsProfitLoss
        {
            get { return _financialReportsProfitLoss; }
            set
            {
                _financialReportsProfitLoss = value;
                NotifyPropertyChanged(_financialReportsProfitLossEventArgs);
            }
        }

        private string _reportsTaxName;
        public static readonly PropertyChangedEventArgs _reportsTaxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.ReportsTaxName);
        public string ReportsTaxName
        {
            get { return _reportsTaxName; }
            set
            {
                _reportsTaxName = value;
                NotifyPropertyChanged(_reportsTaxNameEventArgs);
            }
        }

        private string _closeTaxName;
        public static readonly PropertyChangedEventArgs _closeTaxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CloseTaxName);
        public string CloseTaxName
        {
            get { return _closeTaxName; }
            set
            {
                _closeTaxName = value;
                NotifyPropertyChanged(_closeTaxNameEventArgs);
            }
        }

        private string _taxName;
        public static readonly PropertyChangedEventArgs _taxNameEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.TaxName);
        public string TaxName
        {
            get { return _taxName; }
            set
            {
                _taxName = value;
                NotifyPropertyChanged(_taxNameEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditFinAccountEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditFinAccount);
        private bool _canEditFinAccount = false;
        public bool CanEditFinAccount
        {
            get { return _canEditFinAccount; }
            set
            {
                _canEditFinAccount = value;
                NotifyPropertyChanged(_canEditFinAccountEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _cashbookReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CashbookReports);
        private ObservableCollection<DOReport> _cashbookReports;
        public ObservableCollection<DOReport> CashbookReports
        {
            get { return _cashbookReports; }
            set
            {
                _cashbookReports = value;
                NotifyPropertyChanged(_cashbookReportsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _cashbookGstReportsEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CashbookGstReports);
        private ObservableCollection<DOReport> _cashbookGstReports;
        public ObservableCollection<DOReport> CashbookGstReports
        {
            get { return _cashbookGstReports; }
            set
            {
                _cashbookGstReports = value;
                NotifyPropertyChanged(_cashbookGstReportsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditJournalBatchEventArgs = ObservableHelper.CreateArgs<RibbonMenuViewModel>(x => x.CanEditJournalBatches);
        private bool _canEditJournalBatch = false;
        public bool CanEditJournalBatches
        {
            get { return _canEditJournalBatch; }
            set
            {
                _canEditJournalBatch = value;
                NotifyPropertyChanged(_canEditJournalBatchEventArgs);
            }
        }

        [ExportCommand("Edit journal batches", "Set journal batches")]
        public static void EditJournalBatches(object p)
        {
            LaunchPopupWindow<Infusion.ViewModels.Helpers.GenericParameters>("General", DOGenericObjectCommands.GetCommand((Int32)GenericController.JournalBatch));
        }

    }
}
