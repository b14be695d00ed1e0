/*
 * Runs a customer payment form. Choosing a customer loads its details in the background, and
 * opening the outstanding tab loads that customer's open lines into CustomerPayments. Commands set
 * each line's PostedAmount: clear all, pay all, or spread an entered auto-pay amount across the
 * lines in order. ReceiveNow first takes an audit number, then posts the lines with it, and can
 * preview or email a receipt built from the lines that received money. Save stores the lines and
 * the customer's notes without receiving them. Each successful save or receipt ends in ResetVM,
 * and SaveAndClose checks the cleared CustomerPayments to decide whether to close.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

using Cinch;

using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Helpers;

#endregion Using Directives

namespace Infusion.ViewModels
{
    /// <summary>
    /// Members used here but not declared here, such as CustomerPayments, SelectedBankAccount,
    /// BankAccounts, InternalNotes and _messageBoxService, are inherited through
    /// PaymentBaseViewModel.
    /// </summary>
    public class CustomerPaymentViewModel : PaymentBaseViewModel
    {
        #region Constructor
        /// <summary>
        /// public Constructor
        /// </summary>
        public CustomerPaymentViewModel()
            : base()
        {
            // Each command pairs a CanExecute property with an Execute method, and the command
            // parameter is ignored by both.
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            SaveAndCloseCommand = new SimpleCommand<object, object>(x => CanExecuteSaveAndCloseCommand, x => ExecuteSaveAndCloseCommand());
            ReceiveNowCommand = new SimpleCommand<object, object>(x => CanExecuteReceiveNowCommand, x => ExecuteReceiveNowCommand());
            PayNoneCommand = new SimpleCommand<object, object>(x => CanExecutePayNoneCommand, x => ExecutePayNoneCommand());
            PayAllCommand = new SimpleCommand<object, object>(x => CanExecutePayAllCommand, x => ExecutePayAllCommand());
            AutoPayCommand = new SimpleCommand<object, object>(x => CanExecuteAutoPayCommand, x => ExecuteAutoPayCommand());
            UnallocatedCommand = new SimpleCommand<object, object>(x => CanExecuteUnallocatedCommand, x => ExecuteUnallocatedCommand());
            // Setting CurrentTabIndex to Outstanding runs through its setter into PaymentTab. No
            // customer is selected yet, so the Outstanding case loads nothing at this point.
            CurrentViewMode = ViewMode.EditMode;
            CurrentTabIndex = (int)PaymentTabs.Outstanding;
        }
        #endregion Constructor

        #region Data Members

        #region Save
        /// <summary>
        /// Save is offered only when at least one outstanding line is loaded. ResetVM sets
        /// CustomerPayments to null, which disables it again.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                if (CustomerPayments == null || CustomerPayments.Count <= 0)
                    return false;
                return true;
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        private void ExecuteSaveCommand()
        {
            // Copies the edited notes onto the customer before saving. This runs outside the try
            // block, so it expects SelectedCustomer to be set.
            ConvertViewModelToDataModel();

            try
            {
                // Payments are saved before the customer. ResetVM runs only if both calls return,
                // so after a failure the entered amounts stay on screen and the user can retry.
                CurrentClientHelper.ClientCustomers.SaveCustomerPayments(CustomerPayments.ToList());
                CurrentClientHelper.ClientCustomers.SaveCustomer(SelectedCustomer);
                ResetVM();
            }
            catch (Exception err)
            {
                // Every command in this class handles errors the same way: it passes the exception
                // to ExceptionHelper with GlobalException, shows the message, and logs it under
                // the user event category.
                ExceptionHelper.CheckExceptionType(err, typeof(GlobalException));
                _messageBoxService.ShowError(err.Message);
                CurrentClientHelper.ClientAudit.LogException(err, EventCategory.User);
            }
        }
        #endregion

        #region Save and Close
        private bool CanExecuteSaveAndCloseCommand
        {
            get
            {
                if (CustomerPayments == null || CustomerPayments.Count <= 0)
                    return false;
                return true;
            }
        }

        public SimpleCommand<object, object> SaveAndCloseCommand { get; private set; }

        private void ExecuteSaveAndCloseCommand()
        {
            try
            {
                // ExecuteSaveCommand catches its own errors, so a failed save does not surface
                // here. The state left afterwards is what tells success from failure.
                SaveCommand.Execute(true);
                // After a successful save, ResetVM has set CustomerPayments to null, so the popup
                // closes only then. After a failed save the lines remain and the popup stays open.
                if (CustomerPayments == null)
                    CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception err)
            {
                ExceptionHelper.CheckExceptionType(err, typeof(GlobalException));
                _messageBoxService.ShowError(err.Message);
                CurrentClientHelper.ClientAudit.LogException(err, EventCategory.User);
            }

        }
        #endregion

        #region ReceiveNow
        private bool CanExecuteReceiveNowCommand
        {
            get
            {
                // Only a chosen bank account is required. A selected customer and loaded lines are
                // not checked here.
                if (SelectedBankAccount.DataValue == null)
                    return false;
                return true;
            }
        }

        public SimpleCommand<object, object> ReceiveNowCommand { get; private set; }

        private void ExecuteReceiveNowCommand()
        {
            try
            {
                // The audit number is fetched once, before posting. The same value then goes to
                // the receive call and to the receipt report's AuditNumber parameter.
                var auditNumber = CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.CustomerPayment);

                // Posts every line with its PostedAmount, plus the unallocated amount, payment
                // method, date, bank account and audit number. The last two arguments are an empty
                // string and the current Reference text.
                CurrentClientHelper.ClientCustomers.ReceiveCustomerPayments(
                    CustomerPayments.ToList(), UnAllocatedValue, SelectedCustomer,
                    SelectedPaymentMethod.LookupID, PaymentDate, SelectedBankAccount.DataValue.AccountID,
                    auditNumber, string.Empty, _reference);

                // The receipt is built after posting but before ResetVM, so CustomerPayments still
                // holds the amounts that were just received.
                if (IsPrintRecepit)
                {
                    ReportParameterViewModel vm = SetupPaymentReceiptReport(auditNumber);
                    vm.PreviewReportCommand.Execute(true);
                }

                if (IsEmailRecepit)
                {
                    var data = SetupPaymentReceiptReportParameters(auditNumber);
                    // Only the first line, or null if there are none, is passed along with the
                    // receipt report.
                    var response = CurrentClientHelper.ClientCustomers.EmailCustomerReceipt(data,CustomerPayments.FirstOrDefault());
                    // A non-empty response counts as a failed email. The form is still reset
                    // because the payment has already been received.
                    if (!string.IsNullOrEmpty(response))
                    {
                        var message = string.Format("Email cannot be sent. Please see the Audit log for further details.");
                        _messageBoxService.ShowInformation(message);
                        ResetVM();
                        return;
                    }
                    if (string.IsNullOrEmpty(response))
                    {
                        _messageBoxService.ShowInformation("Email sent sucessfully.");
                    
                    }
                }
                
                // Reached when no email was requested or the email succeeded. It clears the form
                // for the next customer.
                ResetVM();
            }
            catch (Exception err)
            {
                ExceptionHelper.CheckExceptionType(err, typeof(GlobalException));
                _messageBoxService.ShowError(err.Message);
                CurrentClientHelper.ClientAudit.LogException(err, EventCategory.User);
            }
        }
        #endregion

        #region PayNone
        private bool CanExecutePayNoneCommand
        {
            get
            {
                // Always enabled. If CustomerPayments is null, the loop below throws and the error
                // goes to the catch block.
                return true;
            }
        }

        public SimpleCommand<object, object> PayNoneCommand { get; private set; }

        private void ExecutePayNoneCommand()
        {
            try
            {
                // Clears both Discount and PostedAmount on every line. The AutoPayValue setter
                // calls this first, so its distribution starts from zero.
                foreach (DOCustomerOpen item in CustomerPayments)
                {
                    item.Discount = 0;
                    item.PostedAmount = 0;
                }
            }
            catch (Exception err)
            {
                ExceptionHelper.CheckExceptionType(err, typeof(GlobalException));
                _messageBoxService.ShowError(err.Message);
                CurrentClientHelper.ClientAudit.LogException(err, EventCategory.User);
            }
        }
        #endregion

        #region PayAll
        private bool CanExecutePayAllCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> PayAllCommand { get; private set; }

        private void ExecutePayAllCommand()
        {
            try
            {
                foreach (DOCustomerOpen item in CustomerPayments)
                {
                    item.Discount = 0;
                    // Pays each line's full Credit with no discount. A negative Credit becomes a
                    // negative posting.
                    item.PostedAmount = item.Credit;
                }
            }
            catch (Exception err)
            {
                ExceptionHelper.CheckExceptionType(err, typeof(GlobalException));
                _messageBoxService.ShowError(err.Message);
                CurrentClientHelper.ClientAudit.LogException(err, EventCategory.User);
            }
        }
        #endregion

        #region Unallocated

        private bool _unAllocatedSelected;
        /// <summary>
        /// The event args are built once per class and reused for every change notification of this
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _unAllocatedSelectedEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.UnAllocatedSelected);
        public bool UnAllocatedSelected
        {
            get
            {
                if (UnAllocatedValue == 0M)
                {
                    UnAllocatedValue = 0.00M;
                }
                return _unAllocatedSelected;
            }
            set
            {
                if (_unAllocatedSelected == value) return;
                _unAllocatedSelected = value;
                NotifyPropertyChanged(_unAllocatedSelectedEventArgs);
            }
        }

        private decimal _unAllocatedValue;
        public static readonly PropertyChangedEventArgs _unAllocatedValueEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.UnAllocatedValue);
        public virtual decimal UnAllocatedValue
        {
            get { return _unAllocatedValue; }
            set
            {
                if (_unAllocatedValue == value) return;
                _unAllocatedValue = value;
                // Any change to the amount lowers UnAllocatedSelected. The flag is raised again
                // only by UnallocatedCommand.
                UnAllocatedSelected = false;
                NotifyPropertyChanged(_unAllocatedValueEventArgs);
            }
        }

        private bool CanExecuteUnallocatedCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> UnallocatedCommand { get; private set; }

        private void ExecuteUnallocatedCommand()
        {
            try
            {
                // Only raises the flag. The amount itself is entered through UnAllocatedValue.
                UnAllocatedSelected = true;
            }
            catch (Exception error)
            {
                ExceptionHelper.CheckExceptionType(error, typeof(GlobalException));
                _messageBoxService.ShowError(error.Message);
                CurrentClientHelper.ClientAudit.LogException(error, EventCategory.User);
            }
        }
        #endregion

        #region AutoPay
        private bool _autoPaySelected;
        public static readonly PropertyChangedEventArgs _autoPaySelectedEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.AutoPaySelected);
        public bool AutoPaySelected
        {
            get { return _autoPaySelected; }
            set
            {
                if (_autoPaySelected == value) return;
                _autoPaySelected = value;
                NotifyPropertyChanged(_autoPaySelectedEventArgs);
            }
        }

        private decimal _autoPayValue;
        public static readonly PropertyChangedEventArgs _autoPayValueEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.AutoPayValue);
        public virtual decimal AutoPayValue
        {
            get
            {
                // Decimal keeps its scale, so replacing 0M with 0.00M makes a bound field show
                // "0.00" instead of "0". The two values still compare equal.
                if (_autoPayValue == 0M)
                {
                    _autoPayValue = 0.00M;
                }
                return _autoPayValue;
            }
            set
            {
                if (_autoPayValue == value) return;
                _autoPayValue = value;

                //Reset payment values
                ExecutePayNoneCommand();

                // Worked example: an amount of 150 over credits 100 then 80. The first line gets
                // 100 and leaves 50. The second line is paid 50 only if partial payments are
                // allowed; otherwise it stays at 0.
                decimal remainingValue = value;
                decimal customerValue;
                bool isNegative;

                foreach (DOCustomerOpen item in CustomerPayments)
                {
                    // Once the remaining amount reaches zero, later lines are skipped and keep the
                    // zero set by the reset.
                    if (remainingValue > 0)
                    {
                        customerValue = item.Credit;
                        isNegative = false;
                        // A negative credit is compared by its magnitude, and isNegative records
                        // the sign so a partial posting can restore it.
                        if (customerValue < 0)
                        {
                            customerValue *= -1;
                            isNegative = true;
                        }

                        // The line fits completely, so it gets its full Credit. Subtracting a
                        // negative Credit raises the remainder: with 50 left, a credit of -20
                        // posts -20 and leaves 70.
                        if (remainingValue - customerValue >= 0)
                        {
                            item.Discount = 0;
                            item.PostedAmount = item.Credit;
                            remainingValue -= item.Credit;
                        }
                        else
                        {
                            // Without this setting the line stays at 0 and the loop continues, so
                            // a smaller later line can still be paid in full from what is left.
                            if (CurrentApplicationSettingContext.Customers_AllowAutoPayPartialInvoices == true)
                            {
                                // A negative line that reaches this branch is larger in magnitude
                                // than the remainder. It gets its full negative Credit, and the
                                // remaining amount is dropped to zero.
                                if (isNegative)
                                {
                                    item.Discount = 0;
                                    item.PostedAmount = customerValue * -1;
                                    remainingValue = 0;
                                }
                                else
                                {
                                    item.Discount = 0;
                                    // A positive line takes whatever is left; for example, 50 left
                                    // against a credit of 80 posts 50.
                                    item.PostedAmount = remainingValue;
                                    remainingValue = 0;
                                }
                            }
                        }
                    }
                }

                // The backing field is reset to 0.00 directly, so the distribution does not run
                // again. Entering the same amount next time then counts as a change and
                // redistributes.
                AutoPaySelected = false;
                _autoPayValue = 0.00M;
                NotifyPropertyChanged(_autoPayValueEventArgs);
            }
        }

        private bool CanExecuteAutoPayCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AutoPayCommand { get; private set; }

        private void ExecuteAutoPayCommand()
        {
            try
            {
                // Only raises the flag. The AutoPayValue setter lowers it again after it spreads
                // an amount.
                AutoPaySelected = true;
            }
            catch (Exception error)
            {
                ExceptionHelper.CheckExceptionType(error, typeof(GlobalException));
                _messageBoxService.ShowError(error.Message);
                CurrentClientHelper.ClientAudit.LogException(error, EventCategory.User);
            }
        }
        #endregion

        #region Properties
        private string _reference = string.Empty;
        public static readonly PropertyChangedEventArgs _referenceEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.Reference);
        public virtual string Reference
        {
            get { return _reference; }
            set
            {
                if (_reference == value) return;
                _reference = value;
                NotifyPropertyChanged(_referenceEventArgs);
            }
        }

        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.SelectedCustomer);
        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                if (_selectedCustomer == value) return;
                _selectedCustomer = value;
                // IsBankEnabled has no setter of its own, so its change is announced here straight
                // away. The SelectedCustomer notification waits until the background work below
                // has finished.
                NotifyPropertyChanged(_isBankEnabledEventArgs);

                // The work reads the _selectedCustomer field when it runs. A null customer only
                // zeroes SelectedCustomerID and skips loading.
                new BackgroundTaskManager<int, int>(args =>
                {
                    if (_selectedCustomer != null)
                    {
                        SelectedCustomerID = _selectedCustomer.CustomerID;
                        // A stop-credit customer is still loaded; the user only gets an
                        // informational message.
                        if (_selectedCustomer.IsStopCredit == true)
                        {
                            var message = string.Format("Customer {0} is on stop credit.", _selectedCustomer.CustomerDisplayName);
                            _messageBoxService.ShowInformation(message);
                        }
                        // Copies notes, builds the delivery-address view model, and picks the bank
                        // account for the new customer.
                        ConvertDataModelToViewModel();
                    }
                    else
                        SelectedCustomerID = 0;

                    return 0;
                }, result =>
                {
                    // Raised on completion, so bindings to SelectedCustomer see the loaded ID,
                    // notes and bank account.
                    NotifyPropertyChanged(_selectedCustomerEventArgs);
                })
                {
                    WorkerArgument = 0
                }.RunBackgroundTask();
            }
        }

        public static readonly PropertyChangedEventArgs _isBankEnabledEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.IsBankEnabled);
        /// <summary>
        /// Derived from SelectedCustomer, so it is true whenever any customer is chosen.
        /// </summary>
        public bool IsBankEnabled { get { return (SelectedCustomer != null); } }

        private ManageAssociatedContactViewModel _deliveryAddressesVM;
        public static readonly PropertyChangedEventArgs _deliveryAddressesVMEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.DeliveryAddressesVM);
        public ManageAssociatedContactViewModel DeliveryAddressesVM
        {
            get { return _deliveryAddressesVM; }
            set
            {
                if (_deliveryAddressesVM == value) return;
                _deliveryAddressesVM = value;
                NotifyPropertyChanged(_deliveryAddressesVMEventArgs);
            }
        }

        private CustomerBalancesViewModel _balancesVM;
        public static readonly PropertyChangedEventArgs _balancesVMEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.BalancesVM);
        public CustomerBalancesViewModel BalancesVM
        {
            get { return _balancesVM; }
            set
            {
                if (_balancesVM == value) return;
                _balancesVM = value;
                NotifyPropertyChanged(_balancesVMEventArgs);
            }
        }

        private string _customerCode;
        public static readonly PropertyChangedEventArgs _customerCodeEventArgs = InfObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.CustomerCode);
        public string CustomerCode
        {
            get { return _customerCode; }
            set
            {
                if (_customerCode == value) return;
                _customerCode = value;
                NotifyPropertyChanged(_customerCodeEventArgs);
            }
        }

        private int _currentTabIndex;
        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.CurrentTabIndex);
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                if (_currentTabIndex == value) return;
                _currentTabIndex = value;
                // The index is cast without a range check. A value of 0 or above 4 gives an
                // undefined PaymentTabs value, which falls to the default branch and loads
                // nothing.
                PaymentTab = (PaymentTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        /// <summary>
        /// The numbering starts at 1, so tab index 0 maps to no member.
        /// </summary>
        public enum PaymentTabs
        {
            Details = 1,
            Outstanding = 2,
            Balances = 3,
            PublicNotes = 4
        }

        private PaymentTabs _paymentTab;
        public static readonly PropertyChangedEventArgs _paymentTabEventArgs = ObservableHelper.CreateArgs<CustomerPaymentViewModel>(x => x.PaymentTab);
        public PaymentTabs PaymentTab
        {
            get { return _paymentTab; }
            set
            {
                if (_paymentTab == value) return;
                _paymentTab = value;

                switch (_paymentTab)
                {
                    case PaymentTabs.Balances:
                        // The balances view model is rebuilt only when none exists or it belongs
                        // to a different customer, by reference. This avoids reloading when the
                        // user returns to the same customer's tab.
                        if (BalancesVM == null || BalancesVM.CurrentCustomer != SelectedCustomer)
                        {
                            BalancesVM = new CustomerBalancesViewModel();
                            BalancesVM.CurrentCustomer = SelectedCustomer;

                        }
                        break;
                    case PaymentTabs.Outstanding:
                        // Outstanding lines are fetched again every time this tab becomes active
                        // with a customer chosen. The new collection replaces the old one, so
                        // amounts entered earlier are lost.
                        if (SelectedCustomer != null)
                            CustomerPayments = new System.Collections.ObjectModel.ObservableCollection<DOCustomerOpen>(CurrentClientHelper.ClientCustomers.
                                GetCustomerPaymentsOutstanding(SelectedCustomer.CustomerID));
                        break;
                    case PaymentTabs.PublicNotes:
                        // The notes view model is created once, made read-only, fed the shared
                        // InternalNotes, and registered in ChildVMs. Later tab visits reuse it.
                        if (InternalNotesVM == null)
                        {
                            InternalNotesVM = new CombinedNotesViewModel(InfusionEntity.CUST);
                            InternalNotesVM.CurrentViewMode = ViewMode.ViewOnlyMode;
                            InternalNotesVM.StandardNoteVM.CurrentViewMode = ViewMode.ViewOnlyMode;
                            InternalNotesVM.Notes = InternalNotes;
                            ChildVMs.Add(InternalNotesVM);

                        }
                        break;
                    default:
                        break;
                }
                NotifyPropertyChanged(_paymentTabEventArgs);
            }
        }
        #endregion Properties

        #endregion Data Members

        #region Method
        /// <summary>
        /// Runs inside the SelectedCustomer background task and expects _selectedCustomer to be
        /// non-null.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            InternalNotes.DataValue = _selectedCustomer.InternalNotes;
            // The delivery-address view model is created only when none exists. ResetVM clears it,
            // so each new customer after a reset gets a fresh one tied to that customer.
            if (_deliveryAddressesVM == null)
                DeliveryAddressesVM = new ManageAssociatedContactViewModel(AssociatedContactType.Customer, SelectedCustomer)
                {
                    CurrentViewMode = CurrentViewMode
                };

            // Replaces the chosen bank account, which is what enables ReceiveNowCommand.
            SelectedBankAccount.DataValue = CommonFunctions.SearchSetBankAccountWithLock(BankAccounts, null, CurrentClientHelper, CurrentUserSession,
                GetType().Name, true);
        }

        /// <summary>
        /// Clearing SelectedCustomer starts its background task, which also sets SelectedCustomerID
        /// to 0. Setting CustomerPayments to null disables Save and SaveAndClose and lets
        /// SaveAndClose detect success.
        /// </summary>
        private void ResetVM()
        {
            SelectedCustomer = null;
            SelectedCustomerID = 0;
            CustomerCode = string.Empty;
            SelectedBankAccount.DataValue = null;
            CustomerPayments = null;
            // Setting the amount to 0 already lowers UnAllocatedSelected through its setter. The
            // next line clears the flag even when the amount was already 0.
            UnAllocatedValue = 0;
            UnAllocatedSelected = false;
            AutoPaySelected = false;
            Reference = string.Empty;
            DeliveryAddressesVM = null;
        }

        private void ConvertViewModelToDataModel()
        {
            // This is the only value written back to the customer before SaveCustomer; all other
            // customer fields are saved as loaded.
            SelectedCustomer.InternalNotes = InternalNotes.DataValue;
        }

        private ReportParameterViewModel SetupPaymentReceiptReport(int auditNumber)
        {
            // Wraps the receipt definition so that PreviewReportCommand can show it.
            ReportParameterViewModel reportViewModel = new ReportParameterViewModel
            {
                CurrentReport = SetupPaymentReceiptReportParameters(auditNumber)
            };

            return reportViewModel;
        }

        private DOReport SetupPaymentReceiptReportParameters(int auditNumber)
        {
            StringBuilder auditNumbers = new StringBuilder();

            foreach (DOCustomerOpen payment in CustomerPayments)
            {
                if (payment.PostedAmount != 0)
                {
                    auditNumbers.Append(payment.AuditNumber).Append(',');
                }
            }

            string auditNumbersString = auditNumbers.ToString();
            // Drops the trailing comma. When no line was paid the string stays empty.
            if (auditNumbersString.Length > 0)
                auditNumbersString = auditNumbersString.Remove(auditNumbersString.Length - 1, 1);

            // The receipt definition is looked up by file name through a cached call. The four
            // user parameters below are then added to it.
            DOReport customerPaymentReceipt = CurrentClientHelper.ClientCommon.GetReportByFileNameCached("Customer.PaymentReceipt");
            customerPaymentReceipt.ReportType = ReportType.CustomerPaymentReceipt;

            DOReportParameter reportCustomerAccountNumber = CurrentClientHelper.ClientCommon.CreateReportParameter();

            reportCustomerAccountNumber.ReportID = customerPaymentReceipt.ReportID;
            reportCustomerAccountNumber.ParameterType = ReportParameterType.UserParameter;
            reportCustomerAccountNumber.DataType = ReportDataType.String;
            reportCustomerAccountNumber.Code = "CustomerAccountNumber";
            // The customer's natural account number identifies the customer on the receipt.
            reportCustomerAccountNumber.Value = SelectedCustomer.CustomerIDNatural;
            customerPaymentReceipt.Parameters.Add(reportCustomerAccountNumber);

            DOReportParameter reportCustomerPaymentMethod = CurrentClientHelper.ClientCommon.CreateReportParameter();

            reportCustomerPaymentMethod.ReportID = customerPaymentReceipt.ReportID;
            reportCustomerPaymentMethod.ParameterType = ReportParameterType.UserParameter;
            reportCustomerPaymentMethod.DataType = ReportDataType.Varchar;
            reportCustomerPaymentMethod.Code = "CustomerPaymentMethod";
            reportCustomerPaymentMethod.Value = SelectedPaymentMethod.Description;
            customerPaymentReceipt.Parameters.Add(reportCustomerPaymentMethod);

            DOReportParameter reportAuditNumbers = CurrentClientHelper.ClientCommon.CreateReportParameter();

            reportAuditNumbers.ReportID = customerPaymentReceipt.ReportID;
            reportAuditNumbers.ParameterType = ReportParameterType.UserParameter;
            reportAuditNumbers.DataType = ReportDataType.Varchar;
            reportAuditNumbers.Code = "AuditNumbers";
            // Carries the comma-separated audit numbers of the paid lines.
            reportAuditNumbers.Value = auditNumbersString;
            customerPaymentReceipt.Parameters.Add(reportAuditNumbers);

            DOReportParameter reportAuditNumber = CurrentClientHelper.ClientCommon.CreateReportParameter();

            reportAuditNumber.ReportID = customerPaymentReceipt.ReportID;
            reportAuditNumber.ParameterType = ReportParameterType.UserParameter;
            reportAuditNumber.DataType = ReportDataType.Varchar;
            reportAuditNumber.Code = "AuditNumber";
            // The int audit number from ReceiveNow is stored as the value of a Varchar parameter.
            reportAuditNumber.Value = auditNumber;
            customerPaymentReceipt.Parameters.Add(reportAuditNumber);

            return customerPaymentReceipt;
        }
        #endregion
    }
}
