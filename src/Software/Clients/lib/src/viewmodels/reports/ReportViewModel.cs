/*
 * Backs one report tab, whose report type is fixed at construction and chooses both the tab's
 * display name and which reports are fetched. The report list loads lazily from the client common
 * helper. The constructor reads it to reach its default collection view, so the fetch already
 * happens during construction. Moving that view's current item sets SelectedReport. That rebuilds
 * the parameter-set collection from the chosen report, moves a second view's handler onto it,
 * selects the first set and passes the sets and report file name to the child parameter view
 * model. Moving the set view's current item sets SelectedSet.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Data;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.CommonUtilities.Helpers;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using Infusion.ViewModels.Helpers;
using Infusion.CommonUtilities;
using Infusion.BFProxy;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for the Reports Tabitem
    /// </summary>
    [ExportViewModel("ReportViewModel", true)]
    public class ReportViewModel : InfViewModelBase
    {
        /// <summary>
        /// Default view of the current parameter-set collection, kept so its CurrentChanged handler
        /// can be removed when another report is selected.
        /// </summary>
        private ICollectionView collectionViewSets;

        #region Constructor
        /// <summary>
        /// This Constructor sets the Display Name according to the Report Type
        /// </summary>
        public ReportViewModel(ReportType type)
        {
            // Must be assigned before Reports is first read on the next lines, because the Reports
            // getter fetches by _reportType; otherwise the enum's default value would be used for
            // the fetch.
            this.ReportType = type;
            this.IsFloat = true;
            this.CanFloat = false;

            //Set up the CollectionView to track the selected Report
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Reports);
            // From here on, moving the current item of the reports view, for example by selecting
            // a row bound to it, drives SelectedReport through collectionView_CurrentChanged.
            collectionView.CurrentChanged += collectionView_CurrentChanged;

            // Only sets the tab title; FinancialNormal and FinancialSimple share one title, and
            // the MoneyCashBook title reads the tax-name setting once, when the tab is built.
            switch (type)
            {
                case ReportType.Custom:
                    this.DisplayName = "Custom Reports";
                    break;
                case ReportType.StaffGeneral:
                    this.DisplayName = "Staff Reports";
                    break;
                case ReportType.Asset:
                    this.DisplayName = "Fixed Asset Reports";
                    break;
                case ReportType.AssetLabel:
                    this.DisplayName = "Fixed Asset Labels";
                    break;
                case ReportType.FinancialAdvance:
                    this.DisplayName = "Profit and Loss - Financial Reports";
                    break;
                case ReportType.FinancialStandard:
                    this.DisplayName = "Balance Sheet - Financial Reports";
                    break;
                case ReportType.FinancialNormal:
                case ReportType.FinancialSimple:
                    this.DisplayName = "Financial Reports";
                    break;
                case  ReportType.MoneyCashBook:
                    this.DisplayName = string.Format("Cashbook {0} Reports", CurrentApplicationSettingContext.Financials_TaxName);
                    break;
                case ReportType.DailyBankingReport :
                    this.DisplayName = "Cashbook Daily Banking Report";
                    break;
                case ReportType.Money:
                    this.DisplayName = "Cashbook Reports";
                    break;
                case ReportType.AdminAudit:
                    this.DisplayName = "Audit Trail";
                    break;
                case ReportType.ProductStocktake:
                    this.DisplayName = "Product Stocktake Reports";
                    break;
                case ReportType.ProductStandard:
                    this.DisplayName = "Product Reports";
                    break;
                case ReportType.CustomerStandard:
                    this.DisplayName = "Customer Reports";
                    break;
                case ReportType.CustomerSalesAnalysis:
                    this.DisplayName = "Customer Sales Analysis Reports";
                    break;
                case ReportType.CustomerLabel:
                    this.DisplayName = "Customer Labels";
                    break;
                case ReportType.ProductAudit:
                    this.DisplayName = "Product Audit Reports";
                    break;
                case ReportType.CustomerAudit:
                    this.DisplayName = "Customer Audit Reports";
                    break;
                case ReportType.CustomerStatementRecord:
                    this.DisplayName = "Customer Statements";
                    break;
                case ReportType.CustomerCreditManagement:
                    this.DisplayName = "Customer Credit Management";
                    break;
                case ReportType.CustomerFinanceChargeReport:
                    this.DisplayName = "Customer Finance Charges";
                    break;
                case ReportType.BankRec:
                    this.DisplayName = "Cashbook Bank Reconciliation";
                    break;
                case ReportType.CashbookCloseOff:
                    this.DisplayName = "Cashbook Daily Banking Close Off";
                    break;
                case ReportType.Finanical:
                    this.DisplayName = "Financial Journal Reports";
                    break;
                case ReportType.AuditEventReport:
                    this.DisplayName = "Audit Event Report";
                    break;
                case ReportType.FinancialMyob2Import:
                    this.DisplayName = "Cashbook Import Rules Report";
                    break;
                case ReportType.FixedAssetReconcile:
                    this.DisplayName = "Fixed Asset Reconciliation Reports";
                    break;
                default:
                    // Any report type without a case here makes construction fail after the
                    // reports have already been fetched, so each new ReportType value needs its
                    // own title case.
                    throw new System.NotImplementedException("ReportViewModel_Constructor_DisplayNameNotSet");
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The Report Type
        /// </summary>
        public ReportType ReportType
        {
            get { return _reportType; }
            set
            {
                // Changing the type after construction does not refetch Reports, since the getter
                // only loads while _reports is null.
                if (_reportType == value) { return; }

                _reportType = value;
                NotifyPropertyChanged(_reportTypeEventArgs);
            }
        }
        private ReportType _reportType;

        /// <summary>
        /// Reports in the Model
        /// </summary>
        public ObservableCollectionWrapper<DOReport> Reports
        {
            get 
            {
                if (_reports == null)
                {
                    // Assigns through the setter so a Reports change is raised; the fetch runs
                    // once per instance unless the collection is later set to null.
                    this.Reports = new ObservableCollectionWrapper<DOReport>(CurrentClientHelper.ClientCommon.GetReports(_reportType));
                }

                return _reports; 
            }
            set
            {
                // A collection assigned here later does not get the constructor's CurrentChanged
                // handler, which stays on the default view of the collection read during
                // construction.
                if (_reports == value)  { return; }

                _reports = value;
                NotifyPropertyChanged(_reportsEventArgs);
            }
        }
        private ObservableCollectionWrapper<DOReport> _reports;

        /// <summary>
        /// Report Parameter Sets in the Model
        /// </summary>
        public ObservableCollectionWrapper<DOParameterSet> ParameterSets
        {
            // Read-only to callers; the SelectedReport setter is the only code that replaces the
            // backing collection.
            get { return _parameterSets; }
        }
        private ObservableCollectionWrapper<DOParameterSet> _parameterSets;

        /// <summary>
        /// Oject representing the currently selected Report
        /// </summary>
        public DOReport SelectedReport
        {
            get { return _selectedReport; }
            set
            {
                if (_selectedReport == value) { return; }

                _selectedReport = value;

                // Clearing the selection raises only the SelectedReport change; ParameterSets,
                // SelectedSet and the child view model keep the previous report's values.
                if (_selectedReport == null)
                {
                    NotifyPropertyChanged(ReportViewModel._selectedReportEventArgs);
                    return;
                }

                //always move the parameter set collection along with the report object.
                _parameterSets = new ObservableCollectionWrapper<DOParameterSet>(_selectedReport.ParameterSets);
                // A new wrapper is built from the report's sets on every selection, so the sets
                // always belong to the report now selected.
                NotifyPropertyChanged(ReportViewModel._parameterSetsEventArgs);
                
                // Removing the handler from the old report's set view stops it from still writing
                // SelectedSet after the selection has moved on.
                if (collectionViewSets != null)
                {
                    collectionViewSets.CurrentChanged -= collectionViewSets_CurrentChanged;
                }

                // A new wrapper gives a new default view, which starts with its first item current
                // when it holds any items.
                collectionViewSets = CollectionViewSource.GetDefaultView(_parameterSets);
                collectionViewSets.CurrentChanged += collectionViewSets_CurrentChanged;
                // Assumes the selected report has at least one parameter set, and picks the first
                // one to match the item the new view starts on.
                SelectedSet = _parameterSets[0];

                // The getter creates the child view model on first use, so it always exists before
                // these two assignments.
                ReportParameterVM.ParameterSets = ParameterSets;
                ReportParameterVM.SelectedReportFileName = this.SelectedReport.FileName;

                // Raised last so listeners see the new report only after its sets, selected set
                // and child view model are already updated.
                NotifyPropertyChanged(ReportViewModel._selectedReportEventArgs);
            }
        }
        private DOReport _selectedReport;

        /// <summary>
        /// sub view model for the report parameters
        /// </summary>
        public ReportParameterViewModel ReportParameterVM
        {
            get
            {
                // Created on first read without raising a change, unlike assignments through the
                // setter.
                if (this._reportParameterVM == null)
                {
                    this._reportParameterVM = new ReportParameterViewModel();
                }
                return _reportParameterVM;
            }
            set
            {
                if (this._reportParameterVM == value) { return; }

                this._reportParameterVM = value; 
                NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }
        private ReportParameterViewModel _reportParameterVM;

        /// <summary>
        /// Oject representing the currently selected Parameter Set
        /// </summary>
        public DOParameterSet SelectedSet
        {
            get { return _selectedSet; }
            set
            {
                // Assigning the set already selected raises no notification.
                if (_selectedSet == value) { return; }
                _selectedSet = value;

                NotifyPropertyChanged(ReportViewModel._selectedSetEventArgs);
            }
        }
        private DOParameterSet _selectedSet;
        #endregion

        #region PropertyChangeEventArgs
        /// <summary>
        /// Each argument object is built once from a property expression and shared by all
        /// instances.
        /// </summary>
        public static readonly PropertyChangedEventArgs _reportTypeEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x => x.ReportType);
        public static readonly PropertyChangedEventArgs _reportsEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x=> x.Reports);
        public static readonly PropertyChangedEventArgs _parameterSetsEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x => x.ParameterSets);
        public static readonly PropertyChangedEventArgs _selectedReportEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x => x.SelectedReport);
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x => x.ReportParameterVM);
        public static readonly PropertyChangedEventArgs _selectedSetEventArgs = ObservableHelper.CreateArgs<ReportViewModel>(x => x.SelectedSet);
        #endregion

        #region Private Methods

        void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            var collecitonView = (ListCollectionView)sender;
            // CurrentItem is null when the view has no current position, which takes the setter's
            // null branch.
            this.SelectedReport = (DOReport)collecitonView.CurrentItem;
        }

        void collectionViewSets_CurrentChanged(object sender, EventArgs e)
        {
            var collecitonView = (ListCollectionView)sender;
            // Follows the current item of whichever set view is attached at the time; only one is
            // subscribed, since the SelectedReport setter removes the handler from the old view
            // before adding it to the new one.
            this.SelectedSet = (DOParameterSet)collecitonView.CurrentItem;
        }
        #endregion
    }
}
