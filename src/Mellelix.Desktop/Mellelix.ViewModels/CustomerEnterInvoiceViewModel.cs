/*
 * Drives a customer invoice entry screen: it loads an invoice into editable fields, validates
 * them, and either saves the invoice or posts it with an optional immediate payment. Assigning
 * CurrentInvoice copies the invoice into view fields through ConvertDataModelToViewModel and picks
 * a default stock location. Save and Process both run ValidateForm and then
 * ConvertViewModelToDataModel, in that order, before calling the customer service, so the service
 * receives the edited totals, number and delivery date. Process can also record a payment against
 * the posted invoice and preview a receipt. Cancel tries to roll back an unused invoice number and
 * release a bank account lock. Choosing a tab creates the matching notes, documents or custom
 * field child view models when first needed.
 */
using System;
using System.Text;
using Cinch;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;

using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Common;
using MellelixEntity = Infusion.CommonUtilities.InfusionEntity;

namespace Infusion.ViewModels  
{
    /// <summary>
    /// Reads and sets inherited members such as CurrentTransaction, Locations,
    /// SelectedFromLocation, TotalTaxInclusive, ChildVMs and CalculateTaxTotals, so changes to the
    /// base class can change how entry, totals and validation behave here.
    /// </summary>
    public class CustomerEnterInvoiceViewModel : CustomerInvBaseViewModel       
    {
        /// <summary>
        /// The delegate returns true when the rule is broken, matching the empty rule below, which
        /// returns true for an empty number. It reads _invoiceNumEmptyRule only when it is invoked,
        /// after both static fields are initialised, so the declaration order of the two fields
        /// does not matter.
        /// </summary>
        private static readonly SimpleRule _invoiceNumUniqueRule = new SimpleRule("DataValue", "Invoice Number must be unique.",
        delegate(Object domainObject)
        {
            DataWrapper<string> itemToValid = (DataWrapper<string>)domainObject;
            Boolean isUnique = false;
            // A wrapper that is not editable never breaks this rule.
            if (itemToValid.IsEditable)
            {
                // An empty number is left to the empty rule, so an empty value produces one
                // message rather than two and causes no service call.
                if (!_invoiceNumEmptyRule.ValidateRule(itemToValid))
                {
                    // ParentViewModel is the instance passed to the wrapper in the constructor, so
                    // the cast gives access to the client helper and the invoice being edited.
                    CustomerEnterInvoiceViewModel sourceObject = itemToValid.ParentViewModel as CustomerEnterInvoiceViewModel;
                    // The local named isUnique holds the negated service result, so it is true
                    // (rule broken) when the service reports the number as not unique for this
                    // number and this invoice's InvoiceID.
                    isUnique = !sourceObject.CurrentClientHelper.ClientCustomers.IsInvoiceNumberUnique(itemToValid.DataValue, sourceObject.CurrentInvoice.InvoiceID);
                }
            }

            return isUnique;
        }
        );

        /// <summary>
        /// Broken only for null or a zero-length string; a number made of spaces passes this rule.
        /// </summary>
        private static readonly SimpleRule _invoiceNumEmptyRule = new SimpleRule("DataValue", "Invoice Number cannot be empty.",
        delegate(Object domainObject)
        {
            DataWrapper<string> itemToValid = (DataWrapper<string>)domainObject;
            return (string.IsNullOrEmpty(itemToValid.DataValue));
        });

        /// <summary>
        /// Starts empty rather than null, and is passed as the payment reference when Process
        /// records a payment.
        /// </summary>
        private string _reference = string.Empty;
        /// <summary>
        /// Wrappers of this instance, taken once in the constructor and reused by ValidateForm and
        /// IsValid.
        /// </summary>
        private readonly IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;


        public CustomerEnterInvoiceViewModel()
            : base()
        {
            // The wrapper gets this instance as its parent, which the uniqueness rule relies on,
            // and the shared change args for InvoiceNumber.
            InvoiceNumber = new DataWrapper<string>(this, _customerInvoiceNumberChangeArgs);

            // Taken after InvoiceNumber is assigned, so that wrapper already exists on this
            // instance when the list is built.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<CustomerEnterInvoiceViewModel>(this);

            // Each command's can-execute property returns true, so the buttons are always enabled
            // and checks happen inside the execute methods.
            SaveCommand = new SimpleCommand<object, object>(_ => CanExecuteSaveCommand, _ => ExecuteSaveCommand());
            ProcessCommand = new SimpleCommand<object, object>(_ => CanExecuteProcessCommand, _ => ExecuteProcessCommand());
            CancelCommand = new SimpleCommand<object, object>(_ => CanExecuteCancelCommand, _ => ExecuteCancelCommand());
            CustomerProductsLookupCommand = new SimpleCommand<object, object>(_ => CanExecuteCustomerProductsLookupCommand, _ => ExecuteCustomerProductsLookupCommand());

            SetupDeferredPaymentCommand = new SimpleCommand<object, object>(_ => CanExecuteSetupDeferredPaymentCommand, _ => ExecuteSetupDeferredPaymentCommand());
            ClearDeferredPaymentCommand = new SimpleCommand<object, object>(_ => CanExecuteClearDeferredPaymentCommand, _ => ExecuteClearDeferredPaymentCommand());

            // The empty rule is added before the uniqueness rule; together they report either an
            // empty number or a number already in use, never both.
            this.InvoiceNumber.AddRule(_invoiceNumEmptyRule);
            this.InvoiceNumber.AddRule(_invoiceNumUniqueRule);

            IsFloat = true;

            DisplayName = "Customer Enter Invoice";

            // Setting the index also sets ProductManualSaleTab to Details, for which the tab
            // switch does no work.
            CurrentTabIndex = (int)InvoiceTabs.Details;

            TransactionLinesIsEnabled = false;

            FromLocationIsEnabled = true;
            ToLocationIsEnabled = false;

            // The payment methods come from a cached lookup sorted by description; assigning
            // through the setter also picks a default method while none is selected.
            BankingMethods = new ObservableCollection<DOLookupExternal>(((IBFLookup)CurrentClientHelper.ClientLookup).GetLookupExternalsCached(LookupExternal.PaymentMethod, false).OrderBy(x => x.Description));
        }

        #region ClearDeferredPaymentCommand
        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private bool CanExecuteClearDeferredPaymentCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ClearDeferredPaymentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only shows an information message; no invoice or payment data is read or changed.
        /// </summary>
        private void ExecuteClearDeferredPaymentCommand()
        {
            try
            {
                String msg = String.Format("This functionality has not yet been implemented.");
                _messageBoxService.ShowInformation(msg);
            }
            catch (Exception ex)
            {
                // Same handling as the other commands: the exception goes to
                // ExceptionHelper.CheckExceptionType with GlobalException, its message is shown,
                // and it is logged to the audit service under the System category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion

        #region SetupDeferredPaymentCommand
        private bool CanExecuteSetupDeferredPaymentCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SetupDeferredPaymentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only shows an information message; no invoice or payment data is read or changed.
        /// </summary>
        private void ExecuteSetupDeferredPaymentCommand()
        {
            try
            {
                String msg = String.Format("This functionality has not yet been implemented.");
                _messageBoxService.ShowInformation(msg);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion

        #region SaveCommand
        private bool CanExecuteSaveCommand
        {
            get
            {
                return (true);
            }
        }

        public SimpleCommand<object, object> SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Saves the invoice without posting it; nothing happens unless ValidateForm passes, and no
        /// payment is recorded.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                if (ValidateForm())
                {
                    // Amount is not used by the save call, so a user who entered a payment is told
                    // it will be dropped, and the save still goes ahead.
                    if (Amount > 0)
                    {
                        String msg = String.Format("Payment details will not be saved.");
                        _messageBoxService.ShowInformation(msg);
                    }

                    // Must run before the save so CurrentInvoice carries the tax-inclusive total,
                    // invoice number and delivery date from the form.
                    ConvertViewModelToDataModel();

                    // Saves the invoice together with the transaction and the charge-to and
                    // delivery contact details in one service call.
                    CurrentClientHelper.ClientCustomers.SaveCustomerInvoiceAtomic(CurrentInvoice, CurrentTransaction, ChargeToVM.ContactDetail, DeliveryVM.ContactDetail);

                    // The popup closes with true before the invoice list is told to refresh.
                    CloseActivePopUpCommand.Execute(true);
                    Mediator.Instance.NotifyColleagues("Customers.RefreshManageInvoicesMessage", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion

        #region ProcessCommand
        private bool CanExecuteProcessCommand
        {
            get
            {
                return (true);
            }
        }

        public SimpleCommand<object, object> ProcessCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Posts the invoice and, when Amount is positive, records that amount as a payment against
        /// it; any failed check returns after a message and before anything is posted.
        /// </summary>
        private void ExecuteProcessCommand()
        {
            try
            {
                if (ValidateForm())
                {
                    // Runs before the amount checks because it sets CurrentInvoice.Total from
                    // TotalTaxInclusive, which the next check compares against.
                    ConvertViewModelToDataModel();

                    if (Amount < 0)
                    {
                        String msg = String.Format("Payment amount in the Payment tab is a negative value. Please correct before processing ");
                        _messageBoxService.ShowInformation(msg);
                        return;
                    }

                    // For a total of 110, an Amount of 50 or 110 passes while 120 is rejected;
                    // paying less than the total is allowed.
                    if (Amount > CurrentInvoice.Total)
                    {
                        String msg = String.Format("Payment amount in the Payment tab is greater than the invoice total. Please correct before processing ");
                        _messageBoxService.ShowInformation(msg);
                        return;
                    }


                    // A bank account and payment method are required only when money is received;
                    // with Amount 0 both may be empty.
                    if (Amount > 0 && (SelectedBankingMethod == null || SelectedBankAccount == null))
                    {
                        String msg = String.Format("Please select a bank account and payment method in the Payment tab before processing ");
                        _messageBoxService.ShowInformation(msg);
                        return;
                    }

                    // calls the backend method to post the invoice
                    DOCustomerInvoice aCustomerInvoice = CurrentClientHelper.ClientCustomers.PostCustomerInvoiceAtomic(CurrentInvoice, CurrentTransaction, ChargeToVM.ContactDetail, DeliveryVM.ContactDetail);

                    // The payment is recorded after posting because it needs the audit number the
                    // posted invoice was given.
                    if (Amount > 0)
                    {
                        // Finds the outstanding line that posting created for this customer, by
                        // the posted invoice's audit number, and fills in the amount and reference
                        // before it is passed on.
                        DOCustomerOpen paymentLine = CurrentClientHelper.ClientCustomers.GetCustomerPaymentOutstandingByAuditNumber(CurrentInvoice.CustomerID, aCustomerInvoice.AuditNumber);
                        paymentLine.PostedAmount = Amount;
                        paymentLine.Reference = Reference;

                        List<DOCustomerOpen> objCustomerPayments = new List<DOCustomerOpen>();
                        objCustomerPayments.Add(paymentLine);
                        // The payment is dated DateTime.Now and uses the selected method's
                        // LookupID, the selected account's AccountID and the customer's display
                        // name; the two zero arguments are passed as they stand.
                        CurrentClientHelper.ClientCustomers.ReceiveCustomerPayments(objCustomerPayments, 0, CurrentInvoice.CustomerObject, SelectedBankingMethod.LookupID, DateTime.Now, SelectedBankAccount.AccountID, 0, CurrentInvoice.CustomerObject.CustomerDisplayName, Reference);
                    }


                    // Tells other screens to reload backorders, product history and the invoice
                    // list, since posting can change all three.
                    Mediator.Instance.NotifyColleagues("Customers.RefreshManageBackordersMessage", true);
                    Mediator.Instance.NotifyColleagues("Customers.RefreshProductHistoryMessage", true);
                    Mediator.Instance.NotifyColleagues("Customers.RefreshManageInvoicesMessage", true);

                    _messageBoxService.ShowInformation("Customer Invoice successfully posted.");
                    CloseActivePopUpCommand.Execute(true);

                    // The receipt preview opens after the popup closes and uses the posted
                    // invoice's audit number and the selected payment method.
                    if (IsPrintRecepit)
                    {
                        ReportParameterViewModel viewModel = SetupPaymentReceiptReport(aCustomerInvoice.AuditNumber);
                        viewModel.PreviewReportCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion

        #region CancelCommand
        private bool CanExecuteCancelCommand
        {
            get
            {
                return (true);
            }
        }

        public SimpleCommand<object, object> CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Closes the screen without saving; both cleanup steps run before the workspace and popup
        /// close.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                int currentInvoiceNumber = 0;
                // Only for a transaction not yet stored (ProductTransactionID 0) whose number is
                // all digits: "1042" asks the admin service to roll back 1042, while "INV-1042" is
                // skipped.
                if (CurrentTransaction != null && CurrentTransaction.ProductTransactionID == 0 && Int32.TryParse(this.CurrentInvoice.InvoiceNumber, out currentInvoiceNumber))
                {
                    CurrentClientHelper.ClientAdmin.AttemptAuditNumRollback(AuditNumType.SalesDocNum, currentInvoiceNumber);
                }

                if (SelectedBankAccount != null)
                {
                    // The lock key ends with the runtime type name, so a subclass releases a key
                    // with its own name.
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2("Financial.BankRecAccountLock" + this.GetType().Name, SelectedBankAccount.AccountID, CurrentUserSession.User.UserID);
                }

                // Both close commands get false, unlike Save and Process, which close the popup
                // with true.
                CloseWorkSpaceCommand.Execute(false);
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }
        #endregion

        #region CustomerProductsLookupCommand

        private bool CanExecuteCustomerProductsLookupCommand
        {
            get
            {
                return (true);
            }
        }

        public SimpleCommand<object, object> CustomerProductsLookupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Opens a product lookup for this invoice's customer and passes the chosen product to
        /// SetChosenProduct.
        /// </summary>
        private void ExecuteCustomerProductsLookupCommand()
        {
            try
            {
                CustomerProductLookupViewModel productLookupVM = new CustomerProductLookupViewModel(this.CurrentInvoice.CustomerID);
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", productLookupVM);

                // ShowDialog returns a nullable bool; only true uses the selection, while false or
                // null leave the invoice unchanged.
                if (result == true)
                {
                    SetChosenProduct(productLookupVM.SelectedCustomerProduct.ProductObject);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.System);
            }
        }

        #endregion

        #region View Model Properties

        #region Balances View Model

        /// <summary>
        /// Created once by InitializeBalancesVM for the first customer loaded and never replaced
        /// after that.
        /// </summary>
        public virtual CustomerBalancesViewModel BalancesVM
        {
            get
            {
                return _balancesVM;
            }
            set
            {
                if (_balancesVM == value)
                    return;

                _balancesVM = value;
                NotifyPropertyChanged(_balancesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _balancesVMEventArgs = InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.BalancesVM);
        private CustomerBalancesViewModel _balancesVM;

        #endregion

        #region Amount Property

        /// <summary>
        /// Payment amount from the Payment tab; Process rejects negative values and values above
        /// the invoice total, and Save does not store it.
        /// </summary>
        public virtual decimal Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                if (_amount == value)
                    return;

                _amount = value;

                NotifyPropertyChanged(_amountEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _amountEventArgs =
        InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.Amount);
        private decimal _amount;

        #endregion

        #region Reference Property

        /// <summary>
        /// Payment reference, copied onto the payment line and also passed to
        /// ReceiveCustomerPayments.
        /// </summary>
        public virtual string Reference
        {
            get
            {
                return _reference;
            }
            set
            {
                if (_reference == value)
                    return;

                _reference = value;

                NotifyPropertyChanged(_referenceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _referenceEventArgs =
            InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.Reference);

        #endregion


        #region BankingMethods Property
        /// <summary>
        /// Assigning a list while no method is selected chooses the method described "Cheque", or
        /// the first entry if there is none, or null for an empty list.
        /// </summary>
        public ObservableCollection<DOLookupExternal> BankingMethods
        {
            get
            {
                return _bankingMethods;
            }
            set
            {
                if (_bankingMethods == value)
                    return;

                _bankingMethods = value;

                if (SelectedBankingMethod == null)
                {
                    // SingleOrDefault throws if more than one entry is described "Cheque", which
                    // the command catch blocks do not cover here because this runs in the setter.
                    DOLookupExternal aDOLookupExternal = _bankingMethods.SingleOrDefault(x => x.Description == "Cheque");

                    if (aDOLookupExternal == null)
                        aDOLookupExternal = _bankingMethods.FirstOrDefault();

                    SelectedBankingMethod = aDOLookupExternal;
                }

                NotifyPropertyChanged(_bankingMethodsEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _bankingMethodsEventArgs =
            InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.BankingMethods);
        private ObservableCollection<DOLookupExternal> _bankingMethods;
        #endregion

        #region SelectedBankingMethod Property

        /// <summary>
        /// Must be set, along with SelectedBankAccount, before Process will take a positive Amount;
        /// its Description also goes into the receipt report.
        /// </summary>
        public DOLookupExternal SelectedBankingMethod
        {
            get
            {
                return _selectedBankingMethod;
            }
            set
            {
                if (_selectedBankingMethod == value)
                    return;

                _selectedBankingMethod = value;

                NotifyPropertyChanged(_selectedBankingMethodEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _selectedBankingMethodEventArgs =
            InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.SelectedBankingMethod);
        private DOLookupExternal _selectedBankingMethod;

        #endregion


        #region UserFreight Property

        /// <summary>
        /// Reads and writes CurrentInvoice.Freight directly; there is no equality check, so every
        /// assignment notifies and recalculates the tax totals.
        /// </summary>
        public decimal UserFreight
        {
            get
            {
                return CurrentInvoice.Freight;
            }
            set
            {
                _userFreight = value;
                CurrentInvoice.Freight = value;
                NotifyPropertyChanged(_userFreightEventArgs);
                // Runs after Freight is written so the recalculated totals include the new freight
                // value.
                CalculateTaxTotals();
            }
        }

        public static readonly PropertyChangedEventArgs _userFreightEventArgs =
        InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.UserFreight);
        private decimal _userFreight;

        #endregion

        #region UserRounding Property

        /// <summary>
        /// Reads and writes CurrentInvoice.Rounding directly; as with UserFreight, every assignment
        /// notifies and recalculates the tax totals.
        /// </summary>
        public decimal UserRounding
        {
            get
            {
                return CurrentInvoice.Rounding;
            }
            set
            {
                _rounding = value;
                CurrentInvoice.Rounding = value;
                NotifyPropertyChanged(_roundingEventArgs);
                CalculateTaxTotals();
            }
        }

        public static readonly PropertyChangedEventArgs _roundingEventArgs =
        InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.UserRounding);
        private decimal _rounding;

        #endregion

        #region CurrentInvoice Property

        /// <summary>
        /// Loading an invoice fills the view fields first and then chooses a default stock location
        /// from Locations.
        /// </summary>
        public DOCustomerInvoice CurrentInvoice
        {
            get
            {
                return _currentInvoice;
            }
            set
            {
                if (_currentInvoice == value)
                    return;

                _currentInvoice = value;
                // Runs before the location choice, so the location logic sees the view fields
                // already filled from the new invoice.
                ConvertDataModelToViewModel();

                // With the staff preference on, the staff default location wins and the customer
                // default is used only when the staff has none; otherwise the order is reversed. A
                // DefaultLocationID of 0 means no default, and an ID missing from Locations leaves
                // SelectedFromLocation as it was.
                if (CurrentUserSession.UserPreferenceContext.System_UseStaffAsLocationDefault)
                {
                    DOStaffMember staff = CurrentUserSession.StaffMember;
                    if (staff != null && staff.DefaultLocationID != 0)
                    {

                        foreach (DOProductLocation location in Locations)
                        {
                            if (location.ProductLocationID == staff.DefaultLocationID)
                            {
                                SelectedFromLocation = location;
                                break;
                            }
                        }
                    }
                    else if (_currentInvoice.CustomerObject != null && _currentInvoice.CustomerObject.DefaultLocationID != 0)
                    {
                        foreach (DOProductLocation location in Locations)
                        {
                            if (location.ProductLocationID == _currentInvoice.CustomerObject.DefaultLocationID)
                            {
                                SelectedFromLocation = location;
                                break;
                            }
                        }
                    } // end of else if
                } // end of if
                else
                {
                    // Without the staff preference, a customer DefaultLocationID of 7 selects
                    // location 7 even if the staff member's default is 3.
                    if (_currentInvoice.CustomerObject != null && _currentInvoice.CustomerObject.DefaultLocationID != 0)
                    {
                        foreach (DOProductLocation location in Locations)
                        {
                            if (location.ProductLocationID == _currentInvoice.CustomerObject.DefaultLocationID)
                            {
                                SelectedFromLocation = location;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DOStaffMember staff = CurrentUserSession.StaffMember;
                        if (staff != null && staff.DefaultLocationID != 0)
                        {
                            foreach (DOProductLocation location in Locations)
                            {
                                if (location.ProductLocationID == staff.DefaultLocationID)
                                {
                                    SelectedFromLocation = location;
                                    break;
                                }
                            }
                        }
                    }
                }

                NotifyPropertyChanged(_currentInvoiceEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentInvoiceEventArgs =
        InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.CurrentInvoice);
        private DOCustomerInvoice _currentInvoice;

        #endregion

        #region DeliveryTime Property

        /// <summary>
        /// Shows and edits only the time part of CurrentInvoice.DeliveryDate, as text in
        /// hour:minute form.
        /// </summary>
        public string DeliveryTime
        {
            get
            {
                // Parts are not zero-padded, so 09:05 is shown as "9:5".
                string time = string.Format("{0}:{1}", CurrentInvoice.DeliveryDate.Hour.ToString(), CurrentInvoice.DeliveryDate.Minute.ToString());

                return time;
            }
            set
            {
                // Text without a colon is ignored silently; with more than one colon only the
                // first two parts are read, and a part that is not an integer shows an error and
                // leaves the date unchanged.
                if (value.Contains(":"))
                {
                    int hour = 0, minutes = 0;

                    string[] temp = value.Split(':');

                    if (!int.TryParse(temp[0], out hour))
                    {
                        _messageBoxService.ShowError("Delivery Time hour value invalid");
                        return;
                    }
                    if (!int.TryParse(temp[1], out minutes))
                    {
                        _messageBoxService.ShowError("Delivery Time minute value invalid");
                        return;
                    }

                    // The current hour and minute are subtracted before the new ones are added:
                    // 14:30 set to "9:05" goes to 00:30, 09:30, 09:00 and then 09:05. Because
                    // AddHours and AddMinutes carry over, "25:00" moves the date into the next day
                    // instead of being rejected.
                    CurrentInvoice.DeliveryDate = CurrentInvoice.DeliveryDate.AddHours(-CurrentInvoice.DeliveryDate.Hour);
                    CurrentInvoice.DeliveryDate = CurrentInvoice.DeliveryDate.AddHours(hour);

                    CurrentInvoice.DeliveryDate = CurrentInvoice.DeliveryDate.AddMinutes(-CurrentInvoice.DeliveryDate.Minute);
                    CurrentInvoice.DeliveryDate = CurrentInvoice.DeliveryDate.AddMinutes(minutes);
                    NotifyPropertyChanged(_deliveryTimeEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _deliveryTimeEventArgs =
          InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.DeliveryTime);


        #endregion

        #region RecurringPeroidTypes Property

        /// <summary>
        /// Loaded from the cached lookup on the first read and kept after that, unless a new list
        /// is assigned.
        /// </summary>
        public List<DOLookupInternal> RecurringPeriodTypes
        {
            get
            {
                if (_recurringPeriodTypes == null)
                    _recurringPeriodTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerRecurringPeriodType);
                return _recurringPeriodTypes;
            }
            set
            {
                if (_recurringPeriodTypes == value)
                    return;

                _recurringPeriodTypes = value;

                NotifyPropertyChanged(_recurringPeriodTypesEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _recurringPeriodTypesEventArgs =
            InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.RecurringPeriodTypes);
        private List<DOLookupInternal> _recurringPeriodTypes;

        #endregion

        #region InvoiceNumber Property

        /// <summary>
        /// Bound wrapper for the invoice number; its rules feed ValidateForm and IsValid, and
        /// ConvertViewModelToDataModel copies its value back onto the invoice.
        /// </summary>
        public DataWrapper<string> InvoiceNumber
        {
            get
            {
                return _customerInvoiceNumber;
            }
            private set
            {
                if (_customerInvoiceNumber == value)
                    return;

                _customerInvoiceNumber = value;

                NotifyPropertyChanged(_customerInvoiceNumberChangeArgs);
            }
        }
        #endregion

        #region EmailInvoiceEnabled Property

        /// <summary>
        /// Set by SetEmailInvoiceEnabled whenever an invoice with a customer is loaded.
        /// </summary>
        public bool EmailInvoiceEnabled
        {
            get
            {
                return _emailInvoiceEnabled;
            }

            set
            {
                if (_emailInvoiceEnabled == value)
                    return;

                _emailInvoiceEnabled = value;

                NotifyPropertyChanged(emailInvoiceEnabledEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs emailInvoiceEnabledEventArgs = ObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.EmailInvoiceEnabled);
        private static readonly PropertyChangedEventArgs _customerInvoiceNumberChangeArgs = InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.InvoiceNumber);
        private Cinch.DataWrapper<string> _customerInvoiceNumber;
        private bool _emailInvoiceEnabled;
        #endregion

        #region IsRateEditEnabled Property

        /// <summary>
        /// Computed on each read: true only when the rates-overwrite application setting is on and
        /// the user has the edit-rates role.
        /// </summary>
        public bool IsRateEditEnabled
        {
            get
            {
                bool isEnabled = false;
                if (CurrentApplicationSettingContext.Customers_AllowRatesOverwrite)
                {
                    isEnabled = CurrentUserSession.HasRoleCustomers_Manage_Invoices_EditRates;
                }

                return isEnabled;
            }

            set
            {
                if (_isRateEditEnabled == value)
                    return;

                _isRateEditEnabled = value;

                NotifyPropertyChanged(isRateEditEnabledEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs isRateEditEnabledEventArgs = InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.IsRateEditEnabled);
        private bool _isRateEditEnabled;

        #endregion

        #region IsPrintRecepit
        /// <summary>
        /// When true, Process opens a payment receipt preview after a successful post.
        /// </summary>
        public virtual bool IsPrintRecepit
        {
            get
            {
                return _isPrintRecepit;
            }

            set
            {
                if (_isPrintRecepit == value)
                    return;

                _isPrintRecepit = value;

                NotifyPropertyChanged(_isTaggedEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _isTaggedEventArgs =
            InfObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.IsPrintRecepit);

        private bool _isPrintRecepit;
        #endregion

        #region CurrentTab Property
        /// <summary>
        /// Tab index from the view; each change is cast to InvoiceTabs and passed to
        /// ProductManualSaleTab, which builds that tab's content.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                return _currentTabIndex;
            }
            set
            {
                if (_currentTabIndex == value)
                    return;

                _currentTabIndex = value;
                // The int is cast without a check, so 6 becomes Payment, and 0 or a value above 7
                // matches no case in the switch.
                ProductManualSaleTab = (InvoiceTabs)_currentTabIndex;
                NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs =
            ObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.CurrentTabIndex);

        private int _currentTabIndex;


        #endregion

        #region ProductManualSaleTab Property
        /// <summary>
        /// Creates a tab's child view model the first time the tab is shown, so tabs the user never
        /// opens cost nothing.
        /// </summary>
        public InvoiceTabs ProductManualSaleTab
        {
            get
            {
                return _productSettingTab;
            }
            set
            {
                if (_productSettingTab == value)
                    return;

                _productSettingTab = value;

                switch (_productSettingTab)
                {
                    case InvoiceTabs.PublicNotes:
                        // The null check means each notes view model is built and added to
                        // ChildVMs only once, keeping the edits made in it.
                        if (PublicNotesVM == null)
                        {
                            PublicNotesVM = new CombinedNotesViewModel(MellelixEntity.Invoice);
                            PublicNotesVM.CurrentViewMode = default(ViewMode);
                            PublicNotesVM.StandardNoteVM.CurrentViewMode = default(ViewMode);
                            PublicNotesVM.Notes = PublicNotes;
                            ChildVMs.Add(PublicNotesVM);
                        }
                        break;
                    case InvoiceTabs.InternalNotes:
                        if (InternalNotesVM == null)
                        {
                            InternalNotesVM = new CombinedNotesViewModel(MellelixEntity.Invoice);
                            InternalNotesVM.CurrentViewMode = default(ViewMode);
                            InternalNotesVM.StandardNoteVM.CurrentViewMode = default(ViewMode);
                            InternalNotesVM.Notes = InternalNotes;
                            ChildVMs.Add(InternalNotesVM);
                        }
                        break;
                    case InvoiceTabs.Documents:
                        if (DocumentsVM == null)
                        {
                            // Documents are tied to the Customer entity and wrap
                            // CurrentTransaction.Documents, so CurrentTransaction must be set
                            // before this tab is opened.
                            DocumentsVM = new DocumentsViewModel(MellelixEntity.Customer);
                            DocumentsVM.Documents = new Infusion.ViewModels.Helpers.ObservableCollectionWrapper<Infusion.DataObjects.DOResource>(CurrentTransaction.Documents);
                            DocumentsVM.CurrentViewMode = CurrentViewMode;
                            ChildVMs.Add(DocumentsVM);
                        }
                        break;
                    case InvoiceTabs.CustomFields:
                        // Called on every visit to the tab, and again by ValidateForm before it
                        // reads custom field errors.
                        InitializeCustomFieldVM();
                        break;
                    case InvoiceTabs.Details:
                        break;
                    case InvoiceTabs.Delivery:
                        break;
                }
                NotifyPropertyChanged(_productSettingTabEventArgs);
            }

        }

        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs =
            ObservableHelper.CreateArgs<CustomerEnterInvoiceViewModel>(x => x.ProductManualSaleTab);

        private InvoiceTabs _productSettingTab;
        #endregion

        #endregion

        #region paymentReciept
        /// <summary>
        /// Builds a receipt report view model for a posted invoice by adding four list criteria to
        /// the cached Customer.PaymentReceipt report.
        /// </summary>
        private ReportParameterViewModel SetupPaymentReceiptReport(int auditNumber)
        {
            DOReport rpt = ((IBFCommon)CurrentClientHelper.ClientCommon).GetReportByFileNameCached("Customer.PaymentReceipt");

            // The report type is set to EmailInvoices on the report object returned from the
            // cache.
            rpt.ReportType = ReportType.EmailInvoices;

            DOReportParameter parameter;

            parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            parameter.ReportID = rpt.ReportID;
            parameter.ParameterType = ReportParameterType.ListReportCriteria;
            parameter.DataType = ReportDataType.Integer;
            // The customer account is passed as CustomerIDNatural.
            parameter.Code = "CustomerAccountNumber";
            parameter.Value = CurrentInvoice.CustomerObject.CustomerIDNatural;
            rpt.Parameters.Add(parameter);

            parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            parameter.ReportID = rpt.ReportID;
            parameter.ParameterType = ReportParameterType.ListReportCriteria;
            parameter.DataType = ReportDataType.String;
            parameter.Code = "CustomerPaymentMethod";
            parameter.Value = SelectedBankingMethod.Description;
            rpt.Parameters.Add(parameter);

            parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            parameter.ReportID = rpt.ReportID;
            parameter.ParameterType = ReportParameterType.ListReportCriteria;
            parameter.DataType = ReportDataType.Integer;
            // The posted invoice's audit number, which selects the payment to print.
            parameter.Code = "AuditNumbers";
            parameter.Value = auditNumber;
            rpt.Parameters.Add(parameter);

            parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
            parameter.ReportID = rpt.ReportID;
            parameter.ParameterType = ReportParameterType.ListReportCriteria;
            parameter.DataType = ReportDataType.String;
            parameter.Code = "AuditNumber";
            // Passed as 0 although the parameter's data type is String.
            parameter.Value = 0;
            rpt.Parameters.Add(parameter);

            return new ReportParameterViewModel
            {
                CurrentReport = rpt,
            };

        }
        #endregion

        #region Methods

        /// <summary>
        /// Always true, so closing is never blocked by unsaved edits.
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Enables email invoicing when the customer has at least one Common email link; an empty
        /// list disables it.
        /// </summary>
        private void SetEmailInvoiceEnabled()
        {
            List<DOEmailLink> emailLink = CurrentClientHelper.ClientCommon.GetEmailLinksByEntityIDAndEmailLinkType(this.CurrentInvoice.CustomerObject.CustomerID, AssociatedContactType.Customer, EmailLinkTypes.Common);

            if (emailLink.Count > 0)
            {
                EmailInvoiceEnabled = true;
                return;
            }
            EmailInvoiceEnabled = false;
        }

        /// <summary>
        /// The base conversion runs first; the rest is skipped for a null invoice, and the
        /// customer-dependent steps for an invoice without a customer.
        /// </summary>
        protected override void ConvertDataModelToViewModel()
        {
            base.ConvertDataModelToViewModel();

            if (CurrentInvoice != null)
            {
                // The same invoice object is also set as the base class's current sale or purchase
                // document.
                this.CurrentSalePurDocument = CurrentInvoice;
                InvoiceNumber.DataValue = CurrentInvoice.InvoiceNumber;
                DeliveryDate = CurrentInvoice.DeliveryDate;

                if (this.CurrentInvoice.CustomerObject != null)
                {
                    InitializeBalancesVM(CurrentInvoice.CustomerObject);

                    // Backorders show only when both the customer and the application setting
                    // allow them; this method sets the column to true but never back to false.
                    if (this.CurrentInvoice.CustomerObject.AllowBackorders && CurrentApplicationSettingContext.Customers_ActivateBackorders)
                    {
                        this.ShowBackordersColumn = true;
                    }

                    SetEmailInvoiceEnabled();
                }
            }
        }

        /// <summary>
        /// The base conversion runs first; then the tax-inclusive total, the invoice number and the
        /// delivery date are written onto the invoice.
        /// </summary>
        protected override void ConvertViewModelToDataModel()
        {
            base.ConvertViewModelToDataModel();

            //update data model.
            CurrentInvoice.Total = TotalTaxInclusive;
            CurrentInvoice.InvoiceNumber = InvoiceNumber.DataValue;
            CurrentInvoice.DeliveryDate = DeliveryDate;
        }

        /// <summary>
        /// Collects every problem into one message so the user sees all errors at once; the
        /// duplicate order number prompt appears only when all other checks pass.
        /// </summary>
        private bool ValidateForm()
        {
            // Starts from IsValid, which already includes the base class checks and every cached
            // wrapper.
            bool isValid = IsValid;
            var errorMessage = new StringBuilder("Please address the following errors:");
            errorMessage.AppendLine(Environment.NewLine);

            // Each invalid wrapper adds the description of each broken rule, one per line.
            foreach (var item in _cachedListOfDataWrappers)
                if (!(item.IsValid))
                {
                    foreach (var rule in item.GetBrokenRules())
                        errorMessage.AppendLine(rule.Description);
                    isValid = false;
                }

            // The custom field view model is initialised here so its Errors can be read even if
            // the Custom Fields tab was never opened.
            InitializeCustomFieldVM();
            foreach (String field in this.CustomFieldVM.Errors)
            {
                errorMessage.AppendLine(field);
                isValid = false;
            }

            // Posting and saving need a stock location; the CurrentInvoice setter tries to pick
            // one, but it can still be null.
            if (SelectedFromLocation == null)
            {
                errorMessage.AppendLine("The stock location must be set.");
                isValid = false;
            }

            // All collected errors are shown in a single information box.
            if (!isValid)
            {
                _messageBoxService.ShowInformation(errorMessage.ToString());
            }
            else if (CurrentApplicationSettingContext.Customers_CheckForDuplicateOrderNumWhenInvoicing && !CurrentClientHelper.ClientCustomers.IsInvoiceOrderNumberUnique(this.CurrentInvoice.ProductTransactionObject.OrderNumber, CurrentInvoice.InvoiceID, CurrentInvoice.CustomerID))
            {
                // When the setting is on and another invoice of this customer has the same order
                // number, the user chooses: Yes keeps the form valid and No stops the save or
                // post.
                if (_messageBoxService.ShowYesNo(string.Format("Duplicate order number found for this customer on another invoice.{0}Do you wish to continue?", Environment.NewLine), CustomDialogIcons.Warning) == CustomDialogResults.No)
                    isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Only the first call creates the balances view model; later calls, even for another
        /// customer, leave it unchanged.
        /// </summary>
        private void InitializeBalancesVM(DOCustomer CurrentCustomer)
        {
            if (_balancesVM == null)
            {
                this.BalancesVM = new CustomerBalancesViewModel();
                // The customer is set after the view model is assigned to BalancesVM.
                this.BalancesVM.CurrentCustomer = CurrentCustomer;
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// True only when the base class is valid and every cached wrapper passes its rules.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        #endregion


        /// <summary>
        /// Numbered from 1 to match the tab index cast in CurrentTabIndex; Payment has no case in
        /// the tab switch.
        /// </summary>
        public enum InvoiceTabs
        {
            Details = 1,
            Delivery = 2,
            PublicNotes = 3,
            InternalNotes = 4,
            CustomFields = 5,
            Payment = 6,
            Documents = 7
        }
    }
}
