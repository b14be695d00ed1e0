/*
 * A view model for a screen that prints customer statements. It collects the statement filters and
 * hands them to a ReportViewModel for preview or print; the filters are account, sort key and
 * group ranges, customer type, print order, statement date, several yes/no flags and the statement
 * type. PreviewCommand and PrintCommand follow the same path: each builds a new ReportViewModel
 * for ReportType.CustomerStatementRecord, then SetupParameters picks the report file from the
 * statement type and fills the named report parameters, and only then is the report's own command
 * executed. Lookup lists load lazily from the client lookup cache. Selections default to the first
 * list entry or to a fixed upper bound, so ranges are open-ended when the user leaves them blank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;

using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Holds each filter as a bindable property that raises PropertyChanged only when the value
    /// actually changes. All report-building work happens in the private methods at the end, which
    /// read these properties through their getters, so any lazy defaults are applied at that
    /// moment.
    /// </summary>
    public class CustomerPrintStatementsViewModel : InfViewModelBase
    {
        #region Data


        /// <summary>
        /// Set when the view model is constructed and includes the time of day. It is sent
        /// unchanged as the CustomerStatementDate parameter.
        /// </summary>
        private DateTime _statementDate = DateTime.Now;
        private ObservableCollection<DOLookupExternal> _printOrder;
        /// <summary>
        /// Each event-args object in this region is built once and reused for every change
        /// notification of its property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _printOrderEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.PrintOrder);

        private DOLookupExternal _selectedPrintOrder;
        public static readonly PropertyChangedEventArgs _selectedPrintOrderEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedPrintOrder);
        public static readonly PropertyChangedEventArgs _statementDateEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.StatementDate);
        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedCustomer);

        private ObservableCollection<DOLookupExternal> _customerTypes;
        public static readonly PropertyChangedEventArgs _customerTypesEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.CustomerTypes);
        private DOLookupExternal _selectedCustomerTypes;
        public static readonly PropertyChangedEventArgs _selectedCustomerTypesEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedCustomerTypes);
        private string _sortKey;
        public static readonly PropertyChangedEventArgs __sortKeyEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SortKey);
        private bool _isPrintCreditStatements;
        public static readonly PropertyChangedEventArgs _isPrintCreditStatementsEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.IsPrintCreditStatements);
        private bool _isPrintZeroBalanceStatements;
        public static readonly PropertyChangedEventArgs _isPrintZeroBalanceStatementsEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.IsPrintZeroBalanceStatements);
        private bool _isIncludeAccountsWithNoTransactions;
        public static readonly PropertyChangedEventArgs _isIncludeAccountsWithNoTransactionsEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.IsIncludeAccountsWithNoTransactions);
        private bool _isRegionIncludePaidTransactions;
        public static readonly PropertyChangedEventArgs _isRegionIncludePaidTransactionsEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.IsRegionIncludePaidTransactions);
        private bool _isDontEmailStatements;
        public static readonly PropertyChangedEventArgs _isDontEmailStatementsEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.IsDontEmailStatements);
        private DOCustomer _selectedAccountFrom;
        public static readonly PropertyChangedEventArgs _selectedAccountFromEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedAccountFrom);
        private DOCustomer _selectedAccountTo;
        public static readonly PropertyChangedEventArgs _selectedAccountToEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedAccountTo);
        private DOCustomer _selectedSortKeyFrom;
        public static readonly PropertyChangedEventArgs _selectedSortKeyFromEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedSortKeyFrom);
        private DOCustomer _selectedSortKeyTo;
        public static readonly PropertyChangedEventArgs _selectedSortKeyToEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedSortKeyTo);
        private DOLookupExternal _selectedGroupFrom;
        public static readonly PropertyChangedEventArgs __selectedGroupFromEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedGroupFrom);
        private DOLookupExternal _selectedGroupTo;
        public static readonly PropertyChangedEventArgs __selectedGroupToEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedGroupTo);
        private DOLookupInternal _selectedStatementType;
        public static readonly PropertyChangedEventArgs _selectedStatementTypeEventArgs = InfObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.SelectedStatementType);
        private List<DOLookupInternal> _statementTypes;
        public static readonly PropertyChangedEventArgs _statementTypesEventArgs = ObservableHelper.CreateArgs<CustomerPrintStatementsViewModel>(x => x.StatementTypes);
        #endregion


        /// <summary>
        /// Sets the document's window behaviour and title, and wires both commands. No lookup data
        /// is loaded here; lists load the first time a binding or a command reads them.
        /// </summary>
        public CustomerPrintStatementsViewModel()
        {
            // set the default shape and visibility
            IsFloat = true;
            IsCloseable = true;
            DisplayName = "Print Customer Statements";

            // Each can-execute delegate ignores its parameter and re-reads the property each time
            // it is queried, so command availability follows the current statement type.
            PrintCommand = new SimpleCommand<object, object>(x => CanExecutePrintCommand,
                                                              x => ExecutePrintCommand());
            PreviewCommand = new SimpleCommand<object, object>(x => CanExecutePreviewCommand,
                                                             x => ExecutePreviewCommand());
        }

        #region Preview Command
        /// <summary>
        /// Reading this calls Validate, which reads SelectedStatementType and can trigger the first
        /// load of StatementTypes.
        /// </summary>
        public bool CanExecutePreviewCommand
        {
            get
            {
                return Validate();
            }
        }

        public SimpleCommand<Object, Object> PreviewCommand { get; private set; }

        /// <summary>
        /// Builds a fresh ReportViewModel on every run, so no parameter values carry over from an
        /// earlier preview or print.
        /// </summary>
        private void ExecutePreviewCommand()
        {
            try
            {
                var reportVM = new ReportViewModel(ReportType.CustomerStatementRecord);
                // Must run before the Execute call, because it selects the report and writes every
                // parameter the preview will use.
                SetupParameters(reportVM);
                reportVM.ReportParameterVM.PreviewReportCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Any exception raised while building parameters also lands here, including a
                // parameter code that is not found. It is checked against GlobalException, shown
                // in an error box and logged to the client audit under GlobalExceptions.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalExceptions);
                return;
            }
        }

        #endregion PreviewCommand

        #region Print Command

        private bool CanExecutePrintCommand
        {
            get
            {
                return Validate();
            }
        }

        public SimpleCommand<Object, Object> PrintCommand { get; private set; }

        /// <summary>
        /// Identical to ExecutePreviewCommand except that it ends with the report's PrintCommand
        /// instead of PreviewReportCommand.
        /// </summary>
        private void ExecutePrintCommand()
        {
            try
            {
                var reportVM = new ReportViewModel(ReportType.CustomerStatementRecord);
                SetupParameters(reportVM);
                reportVM.ReportParameterVM.PrintCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.GlobalExceptions);
                return;
            }
        }

        #endregion PrintCommand

        #region Public Properties
        /// <summary>
        /// On first read, loads the StatementPrintOrder lookup from the cache, sorts it in place
        /// with CustomerTypeCodeComparer and wraps it in a collection. This first load writes the
        /// field directly, so it raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<DOLookupExternal> PrintOrder
        {
            get
            {
                if (_printOrder == null)
                {
                    var tempList = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.StatementPrintOrder, false);
                    tempList.Sort(new Infusion.CommonUtilities.CustomerTypeCodeComparer());
                    _printOrder = new ObservableCollection<Infusion.DataObjects.DOLookupExternal>(tempList);
                }
                return _printOrder;
            }
            set
            {
                if (_printOrder == value)
                    return;
                _printOrder = value;
                NotifyPropertyChanged(_printOrderEventArgs);
            }
        }

        public DOLookupExternal SelectedPrintOrder
        {
            get
            {
                if (_selectedPrintOrder == null)
                {
                    // Defaults to the first print-order entry, which is null if the lookup is
                    // empty. MapPrintOrder reads Code from this value.
                    _selectedPrintOrder = PrintOrder.FirstOrDefault();
                }
                return _selectedPrintOrder;
            }
            set
            {
                if (_selectedPrintOrder == value)
                    return;
                _selectedPrintOrder = value;
                NotifyPropertyChanged(_selectedPrintOrderEventArgs);
            }
        }
        public DateTime StatementDate
        {
            get { return _statementDate; }
            set
            {
                if (_statementDate == value)
                    return;
                _statementDate = value;
                NotifyPropertyChanged(_statementDateEventArgs);
            }
        }
        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                if (_selectedCustomer == value)
                    return;
                _selectedCustomer = value;
                NotifyPropertyChanged(_selectedCustomerEventArgs);
            }
        }

        /// <summary>
        /// Loaded the same way as PrintOrder, but from the CustomerType lookup.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> CustomerTypes
        {
            get
            {
                if (_customerTypes == null)
                {
                    var tempList = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerType, false);
                    tempList.Sort(new CustomerTypeCodeComparer());
                    _customerTypes = new ObservableCollection<DOLookupExternal>(tempList);
                }
                return _customerTypes;
            }
            set
            {
                if (_customerTypes == value)
                    return;
                _customerTypes = value;
                NotifyPropertyChanged(_customerTypesEventArgs);
            }
        }

        public DOLookupExternal SelectedCustomerTypes
        {
            get
            {

                if (_selectedCustomerTypes == null)
                {
                    // Only the default selection gets this treatment; a value the user picks
                    // through the setter is stored as it is. The default expects CustomerTypes to
                    // have at least one entry.
                    _selectedCustomerTypes = CustomerTypes.FirstOrDefault();
                    // When the first entry's Code is "** All **" or "** Unassigned **", its
                    // LookupID is set to 0, so the CustomerType parameter becomes "0". This
                    // changes the shared object that also sits in CustomerTypes.
                    if (_selectedCustomerTypes.Code == "** All **" || _selectedCustomerTypes.Code == "** Unassigned **")
                        _selectedCustomerTypes.LookupID = 0;
                }
                return _selectedCustomerTypes;
            }
            set
            {
                if (_selectedCustomerTypes == value)
                    return;
                _selectedCustomerTypes = value;
                NotifyPropertyChanged(_selectedCustomerTypesEventArgs);
            }
        }
        public string SortKey
        {
            get
            {
                return _sortKey;
            }
            set
            {
                if (_sortKey == value)
                    return;
                _sortKey = value;
                NotifyPropertyChanged(__sortKeyEventArgs);
            }
        }
        public bool IsPrintCreditStatements
        {
            get
            {
                return _isPrintCreditStatements;
            }
            set
            {
                if (_isPrintCreditStatements == value)
                    return;
                _isPrintCreditStatements = value;
                NotifyPropertyChanged(_isPrintCreditStatementsEventArgs);
            }
        }
        public bool IsPrintZeroBalanceStatements
        {
            get
            {
                return _isPrintZeroBalanceStatements;
            }
            set
            {
                if (_isPrintZeroBalanceStatements == value)
                    return;
                _isPrintZeroBalanceStatements = value;
                NotifyPropertyChanged(_isPrintZeroBalanceStatementsEventArgs);
            }
        }
        public bool IsIncludeAccountsWithNoTransactions
        {
            get
            {
                return _isIncludeAccountsWithNoTransactions;
            }
            set
            {
                // Runs before the equality check, so setting true always forces
                // IsPrintZeroBalanceStatements on, even when this flag is already true. Setting
                // false leaves the zero-balance flag as it is.
                if (value == true)
                    IsPrintZeroBalanceStatements = true;
                if (_isIncludeAccountsWithNoTransactions == value)
                    return;
                _isIncludeAccountsWithNoTransactions = value;
                NotifyPropertyChanged(_isIncludeAccountsWithNoTransactionsEventArgs);
            }
        }
        public bool IsRegionIncludePaidTransactions
        {
            get
            {
                return _isRegionIncludePaidTransactions;
            }
            set
            {
                if (_isRegionIncludePaidTransactions == value)
                    return;
                _isRegionIncludePaidTransactions = value;
                NotifyPropertyChanged(_isRegionIncludePaidTransactionsEventArgs);
            }
        }
        public bool IsDontEmailStatements
        {
            get
            {
                return _isDontEmailStatements;
            }
            set
            {
                if (_isDontEmailStatements == value)
                    return;
                _isDontEmailStatements = value;
                NotifyPropertyChanged(_isDontEmailStatementsEventArgs);
            }
        }
        /// <summary>
        /// Stays null until chosen. While it is null, SetupParameters leaves the account range's
        /// lower bound untouched.
        /// </summary>
        public DOCustomer SelectedAccountFrom
        {
            get
            {
                return _selectedAccountFrom;
            }
            set
            {
                if (_selectedAccountFrom == value)
                    return;
                _selectedAccountFrom = value;
                NotifyPropertyChanged(_selectedAccountFromEventArgs);
            }
        }
        public DOCustomer SelectedAccountTo
        {
            get
            {
                // When nothing is chosen, the getter creates a placeholder customer whose
                // CustomerIDNatural "999999999" becomes the account range's RangeValueTo. The
                // getter therefore never returns null.
                if (_selectedAccountTo == null)
                {
                    _selectedAccountTo = new DOCustomer();
                    _selectedAccountTo.CustomerIDNatural = "999999999";
                }
                return _selectedAccountTo;
            }
            set
            {
                if (_selectedAccountTo == value)
                    return;
                _selectedAccountTo = value;
                NotifyPropertyChanged(_selectedAccountToEventArgs);
            }
        }

        /// <summary>
        /// Stays null until chosen. While it is null, the CustomerCode lower bound is not written.
        /// </summary>
        public DOCustomer SelectedSortKeyFrom
        {
            get
            {
                return _selectedSortKeyFrom;
            }
            set
            {
                if (_selectedSortKeyFrom == value)
                    return;
                _selectedSortKeyFrom = value;
                NotifyPropertyChanged(_selectedSortKeyFromEventArgs);
            }
        }
        public DOCustomer SelectedSortKeyTo
        {
            get
            {
                // Creates a placeholder whose CustomerCode "ZZZZZZZZZZZZZZZ" becomes the
                // CustomerCode RangeValueTo, so the getter never returns null.
                if (_selectedSortKeyTo == null)
                {
                    _selectedSortKeyTo = new DOCustomer();
                    _selectedSortKeyTo.CustomerCode = "ZZZZZZZZZZZZZZZ";
                }
                return _selectedSortKeyTo;
            }
            set
            {
                if (_selectedSortKeyTo == value)
                    return;
                _selectedSortKeyTo = value;
                NotifyPropertyChanged(_selectedSortKeyToEventArgs);
            }
        }

        public DOLookupExternal SelectedGroupFrom
        {
            get
            {
                return _selectedGroupFrom;
            }
            set
            {
                if (_selectedGroupFrom == value)
                    return;
                _selectedGroupFrom = value;
                NotifyPropertyChanged(__selectedGroupFromEventArgs);
            }
        }
        public DOLookupExternal SelectedGroupTo
        {
            get
            {
                // Creates a placeholder with Code "ZZZZZZZZZZZZZZZ". SetupParameters reads
                // LookupID, not Code, from this value.
                if (_selectedGroupTo == null)
                {
                    _selectedGroupTo = new DOLookupExternal();
                    _selectedGroupTo.Code = "ZZZZZZZZZZZZZZZ";
                }
                return _selectedGroupTo;
            }
            set
            {
                if (_selectedGroupTo == value)
                    return;
                _selectedGroupTo = value;
                NotifyPropertyChanged(__selectedGroupToEventArgs);
            }
        }
        public DOLookupInternal SelectedStatementType
        {
            get
            {
                if (_selectedStatementType == null)
                {
                    // Defaults to the first statement type. If the lookup is empty this stays
                    // null, Validate returns false and both commands are disabled.
                    _selectedStatementType = StatementTypes.FirstOrDefault();
                }
                return _selectedStatementType;
            }
            set
            {
                if (_selectedStatementType == value)
                    return;
                _selectedStatementType = value;
                NotifyPropertyChanged(_selectedStatementTypeEventArgs);
            }
        }

        public List<DOLookupInternal> StatementTypes
        {
            get
            {
                if (_statementTypes == null)
                {
                    // Goes through the setter, unlike the other lazy lists, so the first load
                    // raises PropertyChanged for StatementTypes.
                    StatementTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CPCStatement);
                }
                return _statementTypes;
            }
            set
            {
                if (_statementTypes == value)
                    return;
                _statementTypes = value;
                NotifyPropertyChanged(_statementTypesEventArgs);
            }
        }

        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Fills the report's parameters, each found by its Code with FirstOrDefault and written to
        /// directly. Every code used here must exist in the selected report's parameter list;
        /// otherwise the write throws inside the command's try block.
        /// </summary>
        private void SetupParameters(ReportViewModel reportVM)
        {
            if (reportVM != null)
            {
                // Matches the report whose FileName equals the mapped name. For an unmapped
                // statement type the name is an empty string, and a message has already been
                // shown.
                reportVM.SelectedReport = reportVM.Reports.FirstOrDefault(x => x.FileName == MapReportFileName());

                // Lower bounds are written only when the user chose one, otherwise the parameter
                // keeps its existing RangeValueFrom. Upper bounds are written every time because
                // their getters supply defaults.
                if (SelectedAccountFrom != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerAccountNumber").RangeValueFrom
                     = SelectedAccountFrom.CustomerIDNatural;
                }
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerAccountNumber").RangeValueTo
                    = SelectedAccountTo.CustomerIDNatural;
                if (SelectedSortKeyFrom != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerCode").RangeValueFrom
                        = SelectedSortKeyFrom.CustomerCode;
                }
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerCode").RangeValueTo
                    = SelectedSortKeyTo.CustomerCode;
                if (SelectedGroupFrom != null)
                {
                    // The group range is sent as LookupID numbers converted to strings, not as
                    // group codes.
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerGroup").RangeValueFrom
                        = SelectedGroupFrom.LookupID.ToString();
                }
                if (SelectedGroupTo != null)
                {
                    reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerGroup").RangeValueTo
                        = SelectedGroupTo.LookupID.ToString();
                }
                // Becomes a customer field name such as "CustomerCode", or an empty string for an
                // unknown print order.
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "SortBy").Value
                    = MapPrintOrder();
                // Relies on SelectedCustomerTypes being non-null, which its default gives when
                // CustomerTypes has entries.
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerType").Value
                    = SelectedCustomerTypes.LookupID.ToString();
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerStatementDate").DateTimeValue
                    = StatementDate;
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "PrintCreditStatements").Value
                    = IsPrintCreditStatements;
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "PrintZeroBalanceStatements").Value
                    = IsPrintZeroBalanceStatements;
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "IncludeAccountsWithNoTransactions").Value
                    = IsIncludeAccountsWithNoTransactions;
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "RegionIncludePaidTransactions").Value
                    = IsRegionIncludePaidTransactions;
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "DontEmailStatements").Value
                    = IsDontEmailStatements;
                // Always false; this screen offers no way to change it.
                reportVM.ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "SplitReport").Value
                    = false;
            }
        }

        /// <summary>
        /// Maps the statement type's Description to a report file name by exact, case-sensitive
        /// match. For example "Openitem-Side Remittance" gives
        /// "CustomerStatement.OpenItemSideRemittance".
        /// </summary>
        private string MapReportFileName()
        {
            switch (SelectedStatementType.Description)
            {
                case "Balance Forward-Std Remittance":
                    return "CustomerStatement.BalFwdStdRemittance";
                case "Balance Forward-R920 Remittance":
                    return "CustomerStatement.BalFwdR920Remittance";
                case "Balance Forward-Inv Statement (Excl)":
                    return "CustomerStatement.BalFwdInvExclRemittance";
                case "Balance Forward-Inv Statement (Incl)":
                    return "CustomerStatement.BalFwdInvInclRemittance";
                case "Openitem-Std Remittance":
                    return "CustomerStatement.OpenItemStdRemittance";
                case "Openitem-R920 Remittance":
                    return "CustomerStatement.OpenItemR920Remittance";
                case "Openitem-Side Remittance":
                    return "CustomerStatement.OpenItemSideRemittance";
                case "Openitem-Inv/Statement (Excl)":
                    return "CustomerStatement.OpenItemInvExclStatement";
                case "Openitem-Inv/Statement (Incl)":
                    return "CustomerStatement.OpenItemInvInclStatement";
                default:
                    // Any other description shows an information message naming it and returns an
                    // empty string, so no report with a real file name is matched.
                    _messageBoxService.ShowInformation(string.Format("Report for {0} has not been implemented ", SelectedStatementType.Description));
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps the print order's Code to a customer field name used as SortBy: "Account Number"
        /// gives "CustomerIDNatural", "Sort Key" gives "CustomerCode" and "Name" gives "FullName".
        /// </summary>
        private string MapPrintOrder()
        {
            string sortString = string.Empty;
            if (SelectedPrintOrder.Code == "Account Number")
                return "CustomerIDNatural";
            if (SelectedPrintOrder.Code == "Sort Key")
                return "CustomerCode";
            if (SelectedPrintOrder.Code == "Name")
                return "FullName";
            // Formats the lookup object itself, not its Code, into the message. An empty string is
            // returned as the sort field.
            _messageBoxService.ShowInformation(string.Format("Unknown print order {0}. ", SelectedPrintOrder));
            return sortString;
        }
        /// <summary>
        /// The only rule checked is that a statement type resolves. All other filters have defaults
        /// or are optional when the commands run.
        /// </summary>
        private bool Validate()
        {
            var valid = true;
            if (SelectedStatementType == null)
                return false;
            return valid;
        }
        #endregion Private Methods

    }
}
