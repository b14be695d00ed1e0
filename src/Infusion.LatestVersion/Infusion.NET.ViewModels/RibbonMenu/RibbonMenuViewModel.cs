/*
 * This part of the ribbon menu view model feeds the ribbon with report lists, permission flags,
 * tax labels and command handlers. Most report collections are fetched from
 * CurrentClientHelper.ClientCommon on the first read of their getter and cached in a backing field
 * until a setter replaces it. The tax labels and the demonstration-company flag are recomputed on
 * every read. Most command handlers call PreCommand and then post a named Mediator message with a
 * payload. Many handlers catch errors, pass them to ExceptionHelper.CheckExceptionType, show them
 * through _messageBoxService and log them through ClientAudit under EventCategory.Startup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    public partial class RibbonMenuViewModel : InfViewModelBase
    {
        #region Properties Registrations
        #region Reporting
        /// <summary>
        /// Customer reports are loaded on the first read and cached in _customerReports. Later
        /// reads do not call the service again until the setter replaces the collection. Assigning
        /// null makes the next read fetch again.
        /// </summary>
        public ObservableCollection<DOReport> CustomerReports
        {
            get
            {
                if (_customerReports == null)
                {
                    // The service result is copied into a List, and then into a new
                    // ObservableCollection, so the cached collection is separate from whatever
                    // GetReports returned.
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.Customers));
                    _customerReports = new ObservableCollection<DOReport>(tempReports);
                }

                return _customerReports;

            }
            set
            {
                // This is a reference comparison. Assigning the same instance raises no
                // PropertyChanged. A different collection with identical items still notifies.
                if (_customerReports == value)
                    return;

                _customerReports = value;
                NotifyPropertyChanged(_customerReportsEventArgs);

            }
        }
        /// <summary>
        /// Same lazy, cached pattern as CustomerReports, using ReportType.CustomerSalesAnalysis.
        /// Only assigning a different instance raises the change notification.
        /// </summary>
        public ObservableCollection<DOReport> CustomerSalesAnalysisReports
        {
            get
            {
                if (_customerSalesAnalysisReports == null)
                {
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.CustomerSalesAnalysis));
                    _customerSalesAnalysisReports = new ObservableCollection<DOReport>(tempReports);
                }

                return _customerSalesAnalysisReports;
            }
            set
            {
                if (_customerSalesAnalysisReports == value)
                    return;

                _customerSalesAnalysisReports = value;
                NotifyPropertyChanged(_customerSalesAnalysisReportsEventArgs);
            }
        }

        /// <summary>
        /// This flag backs CanExecuteModifyStaffCommand. The setter notifies only when the value
        /// actually changes.
        /// </summary>
        public bool CanEditStaff
        {
            get { return _canEditStaff; }
            set
            {
                if (_canEditStaff == value)
                    return;

                _canEditStaff = value;
                NotifyPropertyChanged(_canEditStaffEventArgs);
            }
        }
        /// <summary>
        /// The getter wraps the service result directly, without a List copy. The setter has no
        /// equality guard, so every assignment notifies, even one that assigns the same instance.
        /// </summary>
        public ObservableCollectionWrapper<DOReport> StaffReports
        {
            get
            {
                if (_staffReports == null)
                {
                    _staffReports = new ObservableCollectionWrapper<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.Staff));
                }

                return _staffReports;
            }
            set
            {
                _staffReports = value;
                NotifyPropertyChanged(_staffReportsEventArgs);
            }
        }
        /// <summary>
        /// Staff favourites are fetched with ReportType.Staff and the argument 3, then cached until
        /// replaced.
        /// </summary>
        public ObservableCollectionWrapper<DOReportFavouriteContext> StaffFavouriteReports
        {
            get
            {
                if (_staffFavouriteReports == null)
                {
                    // This assigns through the property setter, not the field. The first read
                    // therefore raises PropertyChanged for StaffFavouriteReports from inside the
                    // getter before the value is returned.
                    StaffFavouriteReports = new ObservableCollectionWrapper<DOReportFavouriteContext>(CurrentClientHelper.ClientCommon.GetReportFavorites(ReportType.Staff, 3));
                }

                return _staffFavouriteReports;
            }
            set
            {
                _staffFavouriteReports = value;
                NotifyPropertyChanged(_staffFavouriteReportsEventArgs);
            }
        }

        /// <summary>
        /// This flag backs CanExecuteModifyFixedAssetCommand. The setter notifies only on a real
        /// change.
        /// </summary>
        public bool CanEditAsset
        {
            get { return _canEditAsset; }
            set
            {
                if (_canEditAsset == value)
                    return;

                _canEditAsset = value;
                NotifyPropertyChanged(_canEditAssetEventArgs);
            }
        }
        /// <summary>
        /// Lazy and cached like the other report lists. The setter notifies on every assignment
        /// because it has no equality check.
        /// </summary>
        public ObservableCollectionWrapper<DOReport> FixedAssetReports
        {
            get
            {
                if (_fixedAssetReports == null)
                {
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.FixedAsset));
                    _fixedAssetReports = new ObservableCollectionWrapper<DOReport>(tempReports);
                }
                return _fixedAssetReports;
            }
            set
            {
                _fixedAssetReports = value;
                NotifyPropertyChanged(_fixedAssetReportsEventArgs);
            }
        }
        /// <summary>
        /// The first read goes through the setter. The field is null and the new wrapper is not, so
        /// the guard passes and a notification fires during that first read.
        /// </summary>
        public ObservableCollectionWrapper<DOReportFavouriteContext> FixedAssetFavouriteReports
        {
            get
            {
                if (_fixedAssetFavoriteReports == null)
                {
                    // ReportType.FixedAsset and the argument 3 are passed to GetReportFavorites,
                    // the same way as the staff favourites.
                    FixedAssetFavouriteReports = new ObservableCollectionWrapper<DOReportFavouriteContext>(CurrentClientHelper.ClientCommon.GetReportFavorites(ReportType.FixedAsset, 3));
                }

                return _fixedAssetFavoriteReports;
            }
            set
            {
                if (_fixedAssetFavoriteReports == value)
                    return;

                _fixedAssetFavoriteReports = value;
                NotifyPropertyChanged(_fixedAssetFavoriteReportsEventArgs);

            }
        }
        /// <summary>
        /// Reconciliation reports are cached in _fixedAssetRecReports after the first fetch. The
        /// setter skips notifying when the same instance is assigned.
        /// </summary>
        public ObservableCollectionWrapper<DOReport> FixedAssetRecReports
        {
            get
            {
                if (_fixedAssetRecReports == null)
                {
                    _fixedAssetRecReports = new ObservableCollectionWrapper<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.FixedAssetReconcile));
                }
                return _fixedAssetRecReports;
            }
            set
            {
                if (_fixedAssetRecReports == value)
                    return;

                _fixedAssetRecReports = value;
                NotifyPropertyChanged(_fixedAssetRecReportsEventArgs);
            }
        }
        /// <summary>
        /// Product reports follow the copy-into-List, lazy-load pattern. Assigning the same
        /// instance is ignored.
        /// </summary>
        public ObservableCollection<DOReport> ProductReports
        {
            get
            {
                if (_productReports == null)
                {
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.Products));
                    _productReports = new ObservableCollection<DOReport>(tempReports);
                }

                return _productReports;
            }
            set
            {
                if (_productReports == value)
                    return;

                _productReports = value;
                NotifyPropertyChanged(_productReportsEventArgs);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the flag flips.
        /// </summary>
        public bool CanEditProduct
        {
            get { return _canEditProduct; }
            set
            {
                if (_canEditProduct == value)
                    return;

                _canEditProduct = value;
                NotifyPropertyChanged(_canEditProductEventArgs);
            }
        }
        /// <summary>
        /// The stocktake list is built directly from the service result. The setter has no guard,
        /// so every assignment notifies.
        /// </summary>
        public ObservableCollection<DOReport> ProductStocktakeReports
        {
            get
            {
                if (_productStocktakeReports == null)
                {
                    _productStocktakeReports = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.Stocktake));
                }

                return _productStocktakeReports;
            }
            set
            {
                _productStocktakeReports = value;
                NotifyPropertyChanged(_productStocktakeReportsEventArgs);
            }
        }

        /// <summary>
        /// The getter queries ClientAdmin on every read and overwrites _isDemonstrationCompany. A
        /// value set through the setter is therefore replaced the next time the property is read.
        /// The setter mainly serves to raise the notification that makes bindings re-read.
        /// </summary>
        public bool IsDemonstrationCompany
        {
            get
            {
                var currentDataBase = CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName();
                // String == is an ordinal, case-sensitive comparison, so only these two exact
                // names give true. A differently cased name, or a null name, gives false.
                _isDemonstrationCompany = currentDataBase == @"Data0000" || currentDataBase == @"InfusionCompany0000";
                return _isDemonstrationCompany;
            }
            set
            {
                if (_isDemonstrationCompany == value)
                    return;

                _isDemonstrationCompany = value;
                NotifyPropertyChanged(_isDemonstrationCompanyEventArgs);
            }
        }

        /// <summary>
        /// The first read goes through the setter, so the initial load raises PropertyChanged.
        /// Later reads return the cached collection.
        /// </summary>
        public ObservableCollection<DOReport> FinancialReportsOther
        {
            get
            {
                if (_financialReportsOther == null)
                {
                    FinancialReportsOther = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.Financials));
                }
                return _financialReportsOther;
            }
            set
            {
                if (_financialReportsOther == value)
                    return;

                _financialReportsOther = value;
                NotifyPropertyChanged(_financialReportsOtherEventArgs);
            }
        }
        /// <summary>
        /// Same via-setter lazy load as FinancialReportsOther, using
        /// ReportType.FinancialsBalanceSheet.
        /// </summary>
        public ObservableCollection<DOReport> FinancialReportsBalSheets
        {
            get
            {
                if (_financialReportsBalSheets == null)
                {
                    FinancialReportsBalSheets = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.FinancialsBalanceSheet));
                }
                return _financialReportsBalSheets;
            }
            set
            {
                if (_financialReportsBalSheets == value)
                    return;

                _financialReportsBalSheets = value;
                NotifyPropertyChanged(_financialReportsBalSheetsEventArgs);
            }
        }
        /// <summary>
        /// Same via-setter lazy load, using ReportType.FinancialsProfitAndLoss.
        /// </summary>
        public ObservableCollection<DOReport> FinancialReportsProfitLoss
        {
            get
            {
                if (_financialReportsProfitLoss == null)
                {
                    FinancialReportsProfitLoss = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.FinancialsProfitAndLoss));
                }
                return _financialReportsProfitLoss;
            }
            set
            {
                if (_financialReportsProfitLoss == value)
                    return;

                _financialReportsProfitLoss = value;
                NotifyPropertyChanged(_financialReportsProfitLossEventArgs);
            }
        }
        /// <summary>
        /// The label is rebuilt from settings on every read. For example, a tax name of "GST" gives
        /// "GST Reports". A null tax name formats as empty, giving " Reports". A value set through
        /// the setter is overwritten on the next read, but its notification prompts bindings to
        /// fetch the current label.
        /// </summary>
        public string ReportsTaxName
        {
            get
            {
                _reportsTaxName = string.Format("{0} Reports", CurrentApplicationSettingContext.Financials_TaxName);
                return _reportsTaxName;
            }
            set
            {
                if (_reportsTaxName == value)
                    return;

                _reportsTaxName = value;
                NotifyPropertyChanged(_reportsTaxNameEventArgs);
            }
        }
        /// <summary>
        /// Recomputed on each read, in the same way. With a tax name of "GST" the result is "Close
        /// Off GST".
        /// </summary>
        public string CloseTaxName
        {
            get
            {
                _closeTaxName = string.Format("Close Off {0}", CurrentApplicationSettingContext.Financials_TaxName);
                return _closeTaxName;
            }
            set
            {
                if (_closeTaxName == value)
                    return;

                _closeTaxName = value;
                NotifyPropertyChanged(_closeTaxNameEventArgs);
            }
        }
        /// <summary>
        /// Always returns the current Financials_TaxName setting. The backing field only serves the
        /// setter's change check.
        /// </summary>
        public string TaxName
        {
            get
            {
                _taxName = CurrentApplicationSettingContext.Financials_TaxName;
                return _taxName;
            }
            set
            {
                if (_taxName == value)
                    return;

                _taxName = value;
                NotifyPropertyChanged(_taxNameEventArgs);
            }
        }
       /// <summary>
       /// The setter notifies only when the flag changes.
       /// </summary>
       public bool CanEditFinAccount
        {
            get { return _canEditFinAccount; }
            set
            {
                if (_canEditFinAccount == value)
                    return;

                _canEditFinAccount = value;
                NotifyPropertyChanged(_canEditFinAccountEventArgs);
            }
        }
        /// <summary>
        /// Cashbook reports are loaded once through a List copy. The setter ignores the same
        /// instance.
        /// </summary>
        public ObservableCollection<DOReport> CashbookReports
        {
            get
            {
                if (_cashbookReports == null)
                {
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.Cashbook));
                    _cashbookReports = new ObservableCollection<DOReport>(tempReports);
                }

                return _cashbookReports;
            }
            set
            {
                if (_cashbookReports == value)
                    return;

                _cashbookReports = value;
                NotifyPropertyChanged(_cashbookReportsEventArgs);
            }
        }
        /// <summary>
        /// Unlike CashbookReports, the first load assigns through the setter. That raises
        /// PropertyChanged for CashbookGstReports during the first read.
        /// </summary>
        public ObservableCollection<DOReport> CashbookGstReports
        {
            get
            {
                if (_cashbookGstReports == null)
                {
                    var tempReports = new List<DOReport>();
                    tempReports.AddRange(CurrentClientHelper.ClientCommon.GetReports(ReportType.CashbookGST));
                    CashbookGstReports = new ObservableCollection<DOReport>(tempReports);
                }

                return _cashbookGstReports;
            }
            set
            {
                if (_cashbookGstReports == value)
                    return;

                _cashbookGstReports = value;
                NotifyPropertyChanged(_cashbookGstReportsEventArgs);
            }
        }
        #endregion Reports
        #endregion

        #region Command Methods

        #region Menu commands

        /// <summary>
        /// The private setter means only this class can assign the command.
        /// </summary>
        public SimpleCommand<object, object> MinimizePopupRibbonCommand { get; private set; }

        public SimpleCommand<object, object> StartProcessCommand { get; private set; }
        /// <summary>
        /// Returns true unconditionally, so the command never reports itself as unavailable.
        /// </summary>
        private bool CanExecuteStartProcessCommand
        {
            get { return true; }
        }
        /// <summary>
        /// Builds a path by cutting the entry assembly's location at its last backslash and
        /// appending the argument text. For example, C:\App\Main.exe with "\Tool.exe" gives
        /// C:\App\Tool.exe. The argument must therefore start with a separator, because the cut
        /// drops the separator. A null or whitespace argument, or a path that does not exist, does
        /// nothing and shows no message.
        /// </summary>
        private void ExecuteStartProcessCommand(object args)
        {
            try
            {
                if (args != null && !string.IsNullOrWhiteSpace(args.ToString()))
                {
                    var executing = Assembly.GetEntryAssembly().Location;
                    var process = string.Empty;
                    // If the location contains no backslash, LastIndexOf returns -1 and Substring
                    // throws ArgumentOutOfRangeException. The catch block below then handles it.
                    process = string.Format("{0}{1}", executing.Substring(0, executing.LastIndexOf(@"\")), args.ToString());
                    if (File.Exists(process))
                    {
                        Process.Start(process);
                    }
                }
            }

            catch (Exception ex)
            {
                // The exception is shown with its raw message and then logged. The message has no
                // command-name prefix, unlike most handlers below.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
            }
        }

        #endregion Menu Commands

        #region Staff Commands

            #region Add Staff Member Command

        public SimpleCommand<object, object> AddStaffCommand { get; private set; }

        /// <summary>
        /// This handler has no try/catch, so an exception from PreCommand or the mediator goes back
        /// to whoever executed the command. The message payload is always true.
        /// </summary>
        private void ExecuteAddStaffCommand(object args)
        {
            PreCommand();
            Mediator.Instance.NotifyColleagues<bool>("Staff.AddMessage", true);
        }

            #endregion

            #region Staff Member Search Command

        public SimpleCommand<object, object> SearchStaffCommand { get; private set; }

        /// <summary>
        /// Not wrapped in try/catch, so a null argument makes x.ToString() throw out of the
        /// handler.
        /// </summary>
        private void ExecuteSearchStaffCommand(object x)
        {
            PreCommand();
            bool runAutomaticSearch = false;
            // TryParse accepts "True" or "false" in any case and sets false on failure. For
            // example, "True" gives true, while "yes" or "1" gives false.
            bool.TryParse(x.ToString(), out runAutomaticSearch);
            Mediator.Instance.NotifyColleagues<bool>("Staff.SearchMessage", runAutomaticSearch);
        }

            #endregion

            #region Duplicate Staff Member Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteDuplicateStaffMemberCommand
        {
            get { return true; }
        } 

        public SimpleCommand<object, object> DuplicateStaffMemberCommand { get; private set; }

        /// <summary>
        /// Posts the shared Common.SelectEntityViewMessage, whose array carries the view mode first
        /// and the lookup grid type second. The modify, enquiry and duplicate commands for both
        /// staff and fixed assets use the same message name and differ only in these two values.
        /// </summary>
        private void ExecuteDuplicateStaffMemberCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                                                   new object[] { ViewMode.Duplicate,
                                                       LookupGridType.Staff});
            }
            catch (Exception ex)
            {
                // Logs first, then shows the error prefixed with the command name, so the dialog
                // text identifies which ribbon action failed.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"DuplicateStaffMemberCommand Error:" + ex.Message);
            }
        }
        #endregion

            #region Modify Staff Member Command

        /// <summary>
        /// Returns the current CanEditStaff flag, so the modify action follows that permission
        /// value.
        /// </summary>
        private bool CanExecuteModifyStaffCommand
        {
            get { return CanEditStaff; }
        } 

        public SimpleCommand<object, object> ModifyStaffCommand { get; private set; }

        /// <summary>
        /// Same selection message as duplicate, but with ViewMode.Modify and the staff grid.
        /// </summary>
        private void ExecuteModifyStaffCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                                                   new object[] { ViewMode.Modify,
                                                       LookupGridType.Staff});
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"ModifyStaffCommand Error:" + ex.Message);
            }
        }
        #endregion

            #region Enquiry Staff Member Command

        private bool CanExecuteEnquiryStaffCommand
        {
            get { return true; }
        }  
      
        public SimpleCommand<object, object> EnquiryStaffCommand { get; private set; }

        /// <summary>
        /// Sends ViewMode.Enquiry with LookupGridType.Staff over the shared selection message.
        /// </summary>
        private void ExecuteEnquiryStaffCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                         new object[] { ViewMode.Enquiry, LookupGridType.Staff});
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"EnquiryStaffCommand Error:" + ex.Message);
            }
        }
        #endregion

            #region Staff Setup Command

        private bool CanExecuteStaffSetupCommand
        {
            get { return true; }
        }  
       
        public SimpleCommand<object, object> StaffSetupCommand { get; private set; }

        /// <summary>
        /// Posts Staff.SetupMessage with true after PreCommand. Failures are logged before they are
        /// shown.
        /// </summary>
        private void ExecuteStaffSetupCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Staff.SetupMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"StaffSetupCommand Error:" + ex.Message);
            }
        }
        #endregion

        #endregion

        #region Reports Commands

        #region Fixed Assets Commands

        #region Add Fixed Asset

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteAddFixedAssetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddFixedAssetCommand { get; private set; }

        /// <summary>
        /// Posts FixedAsset.AddMessage with true. Unlike the staff add handler, exceptions here are
        /// caught, logged and shown.
        /// </summary>
        private void ExecuteAddFixedAssetCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.AddMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"AddFixedAssetCommand Error:" + ex.Message);
            }
        }

        #endregion Add Fixed Asset

        #region Search Fixed Assets Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteSearchFixedAssetsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SearchFixedAssetsCommand { get; private set; }

        /// <summary>
        /// Same parsing as the staff search, but inside try. A null argument's
        /// NullReferenceException is therefore caught, logged and shown instead of escaping.
        /// </summary>
        private void ExecuteSearchFixedAssetsCommand(object x)
        {
            try
            {
                PreCommand();
                bool runAutomaticSearch = false;
                bool.TryParse(x.ToString(), out runAutomaticSearch);
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.SearchMessage", runAutomaticSearch);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"SearchFixedAssetsCommand Error:" + ex.Message);
            }
        }

        #endregion Search Fixed Assets Command

        #region Enquiry Fixed Asset Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteEnquiryFixedAssetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> EnquiryFixedAssetCommand { get; private set; }

        /// <summary>
        /// Sends ViewMode.Enquiry with LookupGridType.FixedAsset over the shared selection message.
        /// </summary>
        private void ExecuteEnquiryFixedAssetCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                         new object[] { ViewMode.Enquiry, LookupGridType.FixedAsset});
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"EnquiryFixedAssetCommand Error:" + ex.Message);
            }
        }

        #endregion Enquiry Fixed Asset Command

        #region Modify Fixed Asset Command

        /// <summary>
        /// Returns the current CanEditAsset flag, so modifying an asset follows that permission.
        /// </summary>
        private bool CanExecuteModifyFixedAssetCommand
        {
            get { return CanEditAsset; }
        }

        public SimpleCommand<object, object> ModifyFixedAssetCommand { get; private set; }

        /// <summary>
        /// Sends ViewMode.Modify with LookupGridType.FixedAsset over the shared selection message.
        /// </summary>
        private void ExecuteModifyFixedAssetCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                         new object[] { ViewMode.Modify, LookupGridType.FixedAsset});
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"ModifyFixedAssetCommand Error:" + ex.Message);
            }
        }

        #endregion Modify Fixed Asset Command

        #region Duplicate Fixed Asset Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteDuplicateFixedAssetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DuplicateFixedAssetCommand { get; private set; }

        /// <summary>
        /// Sends ViewMode.Duplicate with LookupGridType.FixedAsset over the shared selection
        /// message.
        /// </summary>
        private void ExecuteDuplicateFixedAssetCommand()
        {
            try
            {
                PreCommand();
                //select the entity Type
                Mediator.Instance.NotifyColleagues<object[]>("Common.SelectEntityViewMessage",
                                                   new object[] { ViewMode.Duplicate,
                                                       LookupGridType.FixedAsset});
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"DuplicateFixedAssetCommand Error:" + ex.Message);
            }
        }

        #endregion Duplicate Fixed Asset Command

        #region Process Depreciation Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteProcessDepreciationCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProcessDepreciationCommand { get; private set; }

        /// <summary>
        /// Posts FixedAsset.ProcessDepreciationMessage with true after PreCommand.
        /// </summary>
        private void ExecuteProcessDepreciationCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.ProcessDepreciationMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"ProcessDepreciationCommand Error:" + ex.Message);
            }
        }

        #endregion Process Depreciation Command

        #region Increase Value Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteIncreaseValueCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> IncreaseValueCommand { get; private set; }

        /// <summary>
        /// The payload here is an empty string rather than the bool true used by the other
        /// FixedAsset messages, so NotifyColleagues is called with string as its type argument.
        /// </summary>
        private void ExecuteIncreaseValueCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<string>("FixedAsset.IncreaseAssetValueMessage", string.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"IncreaseValueCommand Error:" + ex.Message);
            }
        }

        #endregion Increase Value Command

        #region Sell Asset Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteSellAssetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SellAssetCommand { get; private set; }

        /// <summary>
        /// Like the increase-value handler, this sends an empty string payload, here on
        /// FixedAsset.SellFixedAssetMessage.
        /// </summary>
        private void ExecuteSellAssetCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<string>("FixedAsset.SellFixedAssetMessage", string.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"SellAssetCommand Error:" + ex.Message);
            }
        }

        #endregion Sell Asset Command

        #region Adjust Asset Assets Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteAdjustAssetCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AdjustAssetCommand { get; private set; }

        /// <summary>
        /// Posts FixedAsset.AssetAdjustmentMessage with true.
        /// </summary>
        private void ExecuteAdjustAssetCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.AssetAdjustmentMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The raw exception message is shown before logging, with no command-name prefix.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
            }
        }

        #endregion Adjust Asset Assets Command

        #region Manage Asset Journals Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteManageAssetJournalsCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ManageAssetJournalsCommand { get; private set; }

        /// <summary>
        /// Posts FixedAsset.ManageJournalsMessage with true after PreCommand.
        /// </summary>
        private void ExecuteManageAssetJournalsCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("FixedAsset.ManageJournalsMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // Shows the prefixed error before logging, the reverse of the order used in the
                // staff and add-asset handlers.
                _messageBoxService.ShowError(@"ManageAssetJournalsCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
            }
        }

        #endregion Manage Asset Journals Command

        #region Fixed Asset Reconciliation Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteFixedAssetReconciliationCommand
        {
            get { return true; }
        } 
       
        public SimpleCommand<object, object> FixedAssetReconciliationCommand { get; private set; }

        #endregion

        #endregion Fixed Asset Commands
        #region Products Commands

        #region Product Setup Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteProductSetupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> ProductSetupCommand { get; private set; }

        /// <summary>
        /// Posts Products.SetupMessage with true. Failures are logged and then shown with the
        /// command-name prefix.
        /// </summary>
        private void ExecuteProductSetupCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Products.SetupMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
                _messageBoxService.ShowError(@"ProductSetupCommand Error:" + ex.Message);
            }
        }

        #endregion Product Setup Command

        #endregion Product Commands
        #region Customers Commands

        #region Customer Setup Command

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        private bool CanExecuteCustomerSetupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> CustomerSetupCommand { get; private set; }

        /// <summary>
        /// Posts Customers.SetupMessage with true. On failure the raw message is shown first and
        /// the exception is logged afterwards.
        /// </summary>
        private void ExecuteCustomerSetupCommand()
        {
            try
            {
                PreCommand();
                Mediator.Instance.NotifyColleagues<bool>("Customers.SetupMessage", true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Startup);
            }
        }

        #endregion Customer Setup Command

        #endregion Customers Commands

        #endregion

        #endregion Command Methods
    }

}
