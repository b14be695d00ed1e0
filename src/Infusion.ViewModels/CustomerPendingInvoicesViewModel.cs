/*
 * Screen logic for viewing and maintaining a customer's pending invoices. Choosing a customer,
 * either directly or through SelectedCustomerResult, runs RefreshTransactions, which loads that
 * customer's pending invoices and turns them into display rows. Add, edit and delete each work on
 * the current SelectedCustomer and SelectedTransaction, open a CustomerEnterInvoiceViewModel in
 * the generic dialog window or ask for confirmation, and then rebuild the list. The command
 * handlers wrap their work in a try/catch that passes the exception to ExceptionHelper and then
 * shows and logs it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Data;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using System.Globalization;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The _uiVisualizerService, _messageBoxService and CloseWorkSpaceCommand used below are not
    /// declared in this class, so they come from InfEditableValidatingViewModelBase.
    /// </summary>
    public class CustomerPendingInvoicesViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Builds each command from a CanExecute property and an Execute method; the lambdas ignore
        /// the command parameter, so the value passed to Execute never reaches the handlers.
        /// </summary>
        public CustomerPendingInvoicesViewModel()
        {
            SelectCustomerCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteSelectCustomerCommand,
                                                        x => ExecuteSelectCustomerCommand());

            AddCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteAddCommand,
                                                        x => ExecuteAddCommand());

            EditCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteEditCommand,
                                                        x => ExecuteEditCommand());

            DeleteCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteDeleteCommand,
                                                        x => ExecuteDeleteCommand());

            SwapCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteSwapCommand,
                                                        x => ExecuteSwapCommand());

            CancelCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteCancelCommand,
                                                        x => ExecuteCancelCommand());

            DoubleClickCommand = new SimpleCommand<object, object>(
                                                        x => CanExecuteDoubleClickCommand,
                                                        x => ExecuteDoubleClickCommand());

            // The backing field already starts as null, so the setter's equality check returns at
            // once and no change notification is raised here.
            CurrentLocation = null;
        }

        private bool CanExecuteSelectCustomerCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> SelectCustomerCommand { get; private set; }

        /// <summary>
        /// Shows a customer picker modally and only takes its choice when the dialog returns true;
        /// a false or null result leaves the current customer as it was.
        /// </summary>
        private void ExecuteSelectCustomerCommand()
        {
            try
            {
                SelectCustomerViewModel viewModel = new SelectCustomerViewModel();

                bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel);

                if (showDialog.HasValue && showDialog.Value == true)
                {
                    // Goes through the SelectedCustomer setter, so this assignment also reloads
                    // the pending invoice list and may open the add dialog straight away.
                    SelectedCustomer = viewModel.SelectedCustomer;
                }
            }
            catch (Exception ex)
            {
                // Execution only reaches the message box and audit log if the ExceptionHelper
                // check returns normally.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteAddCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> AddCommand { get; private set; }
        /// <summary>
        /// Prepares a new invoice for SelectedCustomer and opens the entry dialog. SelectedCustomer
        /// must be set; if it is null, the exception that follows is reported by the catch block.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                CustomerEnterInvoiceViewModel enterInvoiceVM = new CustomerEnterInvoiceViewModel();

                // The invoice is linked to the customer by ID and by object, and it takes the
                // customer's full contact name as its name.
                DOCustomerInvoice customerInvoice = CurrentClientHelper.ClientCustomers.CreateCustomerInvoice();
                customerInvoice.CustomerID = this.SelectedCustomer.CustomerID;
                customerInvoice.CustomerObject = this.SelectedCustomer;
                enterInvoiceVM.CurrentInvoice = customerInvoice;
                enterInvoiceVM.CurrentInvoice.Name = this.SelectedCustomer.ContactDetail.FullName;

                //Get a new Audit Number
                enterInvoiceVM.CurrentTransaction.AuditNumber = CurrentClientHelper.ClientAdmin.GetNextAuditNum(CommonUtilities.AuditNumType.ProductTransaction);

                //Add the customer's delivery and charge to contacts
                List<DOAssociatedContact> associatedContacts =
                CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(AssociatedContactType.CustomerContactDetail, this.SelectedCustomer.CustomerID, false);
                // SingleOrDefault returns null when no associated contact is marked default, and
                // it throws when more than one is. In that case the exception goes to the catch
                // block and no dialog is shown.
                DOAssociatedContact defaultAssociatedContact = associatedContacts.SingleOrDefault(x => x.ContactDetailObject.IsDefault == true);

                if (defaultAssociatedContact != null)
                {
                    // The default contact is deep-cloned, so edits made in the dialog do not touch
                    // the customer's stored contact object.
                    enterInvoiceVM.DeliveryVM.ContactDetail = GlobalFunctions.DeepClone(defaultAssociatedContact.ContactDetailObject);
                }
                else
                {
                    // With no default contact, the delivery section starts from a blank contact
                    // detail.
                    enterInvoiceVM.DeliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.CreateContactDetail();
                }

                // The ID and version on the delivery copy are zeroed, so it no longer carries the
                // identity of the record it was cloned from.
                enterInvoiceVM.DeliveryVM.ContactDetail.ContactDetailID = 0;
                enterInvoiceVM.DeliveryVM.ContactDetail.Version = 0;

                // The charge-to contact is also a deep clone with its ID and version reset, built
                // from the customer's own contact detail rather than from an associated contact.
                enterInvoiceVM.ChargeToVM.ContactDetail = GlobalFunctions.DeepClone(this.SelectedCustomer.ContactDetail);
                enterInvoiceVM.ChargeToVM.ContactDetail.ContactDetailID = 0;
                enterInvoiceVM.ChargeToVM.ContactDetail.Version = 0;

                // Starts the dialog with one empty line ready for input.
                enterInvoiceVM.AddNewTransactionLine();

                bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterInvoiceVM);
                // The list is rebuilt only when the dialog returns true. Cancelling leaves the
                // current rows as they are.
                if (showDialog.HasValue && showDialog.Value == true)
                {
                    // Refresh the pending transactions 
                    RefreshTransactions(true, false, 0, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        /// <summary>
        /// Edit is enabled only while a row is selected.
        /// </summary>
        private bool CanExecuteEditCommand
        {
            get
            {
                return SelectedTransaction != null;
            }
        }
        public SimpleCommand<object, object> EditCommand { get; private set; }
        /// <summary>
        /// Reloads the full invoice, its transaction lines and both contact details from the server
        /// by the IDs held in the selected row, then opens the entry dialog on them.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                DOProductTransaction trans = CurrentClientHelper.ClientProducts.GetProductTransactionByID(SelectedTransaction.ProductTransactionID);
                {
                    // A row whose ProductTransactionID no longer resolves to a transaction takes
                    // the else branch, which warns the user and logs an event instead of opening
                    // the dialog.
                    if (trans != null)
                    {
                        CustomerEnterInvoiceViewModel enterInvoiceVM = new CustomerEnterInvoiceViewModel();

                        enterInvoiceVM.CurrentInvoice = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByInvoiceID(SelectedTransaction.InvoiceID);

                        System.Collections.Generic.List<DOProductTransactionLine> prodTranList = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(SelectedTransaction.ProductTransactionID);

                        // Wraps the loaded lines in a new observable collection before one extra
                        // empty line is appended. Tax totals are then recalculated over the full
                        // set.
                        enterInvoiceVM.TransactionLines = new ObservableCollection<DOProductTransactionLine>(prodTranList);

                        enterInvoiceVM.AddNewTransactionLine();
                        enterInvoiceVM.CalculateTaxTotals();

                        // Fresh contact view models are created here instead of reusing the ones
                        // the entry view model already holds, and each is filled from the contact
                        // IDs stored on the invoice.
                        enterInvoiceVM.ChargeToVM = new ProductLocationContactViewModel();
                        enterInvoiceVM.ChargeToVM.ContactDetail = (DOContactDetail)CurrentClientHelper.ClientSecurity.GetContactDetail(enterInvoiceVM.CurrentInvoice.ChargeToContactDetailID);

                        enterInvoiceVM.DeliveryVM = new ProductLocationContactViewModel();
                        enterInvoiceVM.DeliveryVM.ContactDetail = (DOContactDetail)CurrentClientHelper.ClientSecurity.GetContactDetail(enterInvoiceVM.CurrentInvoice.DeliveryContactDetailID);

                        int i = enterInvoiceVM.Locations.Count;

                        // Picks the location whose ID matches the transaction's source location.
                        // It stays null if none matches, and it throws into the catch block if
                        // several match.
                        enterInvoiceVM.SelectedFromLocation = enterInvoiceVM.Locations.SingleOrDefault(x => x.ProductLocationID == trans.LocationFromID);

                       
                        // The dialog result is not checked, so the list below is rebuilt whether
                        // the user saved or cancelled.
                        bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterInvoiceVM);

                        // Refresh the pending transactions with active policy = true
                        RefreshTransactions(true, false, 0, false);
                    }
                    else
                    {
                        string errorMessage = "Could not retrieve associated transaction";
                        // The detail string records both the invoice number and the unresolved
                        // transaction ID, and it is passed to the audit log as a security warning
                        // under the Customers category.
                        string errorDetail = string.Format("Customer Invoice ({0}) contains invalid ProductTransactionID ({1})", SelectedTransaction.InvoiceNumber, SelectedTransaction.ProductTransactionID);

                        _messageBoxService.ShowWarning(errorMessage);
                        CurrentClientHelper.ClientAudit.LogEvent(CommonUtilities.EventLogEntryTypeInfusion.SecurityWarning, CommonUtilities.EventCategory.Customers, errorMessage, errorDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteDeleteCommand
        {
            get
            {
                return SelectedTransaction != null;
            }
        }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }
        /// <summary>
        /// Deletes the selected pending invoice by its InvoiceID, but only after the user answers
        /// Yes. Any other answer does nothing.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you want to delete this pending invoice?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Delete the pending invoice
                    CurrentClientHelper.ClientCustomers.DeleteCustomerPendingInvoice(SelectedTransaction.InvoiceID);

                    // Refresh the pending transactions 
                    RefreshTransactions(true, false, 0, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteSwapCommand
        {
            get
            {
                return false;
            }
        }
        public SimpleCommand<object, object> SwapCommand { get; private set; }
        private void ExecuteSwapCommand()
        {
        }

        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> CancelCommand { get; private set; }
        /// <summary>
        /// Closes the workspace through the inherited command, passing false.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                CloseWorkSpaceCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        private bool CanExecuteDoubleClickCommand
        {
            get
            {
                return true;

            }
        }
        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }
        /// <summary>
        /// Runs the edit command for the selected row. The null check here makes a double-click on
        /// an empty area do nothing, even though CanExecute always returns true.
        /// </summary>
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                if (SelectedTransaction != null)
                {
                    EditCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }
        }

        #region Data Binding
        /// <summary>
        /// Customer that has been selected
        /// </summary>
        private DOCustomer _selectedCustomer;
        /// <summary>
        /// Built once from the property expression and reused for every SelectedCustomer
        /// notification, so no new event args are allocated per change. The other static event args
        /// fields follow the same pattern.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedCustomerEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.SelectedCustomer);
        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            // Setting the same customer again returns early, so it does not trigger another
            // reload.
            set
            {
                if (_selectedCustomer == value)
                    return;

                _selectedCustomer = value;
                NotifyPropertyChanged(_selectedCustomerEventArgs);

                // Fills in the country object from the lookup list when only CountryID is present.
                // If no country has that ID, Country stays null.
                if (_selectedCustomer.ContactDetail.Country == null)
                {
                    List<DOCountry> countries = CurrentClientHelper.ClientLookup.GetCountries();
                    _selectedCustomer.ContactDetail.Country = countries.SingleOrDefault(x => x.CountryID == _selectedCustomer.ContactDetail.CountryID);
                }   
              
                // Passes allowEnterScreen as true, so a customer with no pending invoices goes
                // straight into the add-invoice dialog.
                RefreshTransactions(true, false, 0, true);
                IsSelectedCustomer = true;
            }
        }

        /// <summary>
        /// Customer that has been selected
        /// </summary>
        private DOCustomerResult _selectedCustomerResult;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedCustomerResultEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.SelectedCustomerResult);
        public DOCustomerResult SelectedCustomerResult
        {
            get { return _selectedCustomerResult; }
            // Converts the grid result into a full DOCustomer and assigns it, which runs the
            // SelectedCustomer setter with its reload. Only after that is the change to this
            // property announced.
            set
            {
                if (_selectedCustomerResult == value)
                    return;

                _selectedCustomerResult = value;

                SelectedCustomer = ConvertToDOCustomer(value);

                NotifyPropertyChanged(_selectedCustomerResultEventArgs);
            }
        }

        private bool _isSelectedCustomer;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isSelectedCustomerEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.IsSelectedCustomer);
        [DataMember]
        public virtual bool IsSelectedCustomer
        {
            // The getter ignores the backing field and reports whether SelectedCustomer is set.
            // The setter only stores the flag and raises a change notification so bindings re-read
            // the getter.
            get { return this.SelectedCustomer != null; }
            set
            {
                if (_isSelectedCustomer == value)
                    return;

                _isSelectedCustomer = value;
                NotifyPropertyChanged(_isSelectedCustomerEventArgs);
            }
        }

        private string _customerCode;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _customerCodeEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.CustomerCode);
        public string CustomerCode
        {
            get { return _customerCode; }
            set
            {
                if (_customerCode == value)
                    return;

                _customerCode = value;
                NotifyPropertyChanged(_customerCodeEventArgs);
            }
        }

        private DOProductLocation _currentLocation;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentLocationEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.CurrentLocation);
        public DOProductLocation CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                if (_currentLocation == value)
                    return;

                _currentLocation = value;
                NotifyPropertyChanged(_currentLocationEventArgs);
            }
        }

        private ObservableCollection<DOPendingInvoiceDisplay> _transactions;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _transactionsEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.Transactions);
        public ObservableCollection<DOPendingInvoiceDisplay> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value)
                    return;

                _transactions = value;
                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        /// <summary>
        /// One grid row per pending invoice. Dates and totals are stored as preformatted strings,
        /// and ProductTransactionID and InvoiceID stay as integers so the edit and delete handlers
        /// can look up the stored records.
        /// </summary>
        public class DOPendingInvoiceDisplay
        {
            public string InvoiceNumber { get; set; }
            public string InvoiceDate { get; set; }
            public string OrderNumber { get; set; }
            public string CustomerName { get; set; }
            public string Title { get; set; }
            public string TransactionTotal { get; set; }
            public string Reference { get; set; }
            public string DeliveryDate { get; set; }
            public string DueDate { get; set; }
            public int ProductTransactionID { get; set; }
            public int InvoiceID { get; set; }

            public DOPendingInvoiceDisplay()
            {
                // Does Nothing!

            }
        }

        private DOPendingInvoiceDisplay _selectedTransaction;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedTransactionEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.SelectedTransaction);
        /// <summary>
        /// Edit and delete depend on this value, and RefreshTransactions replaces it on every
        /// reload.
        /// </summary>
        public DOPendingInvoiceDisplay SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value)
                    return;

                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        public enum TransactionOption
        {
            None,
            Add,
            Edit
        }


        private TransactionOption _buttonSelection;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _buttonSelectionEventArgs = DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerPendingInvoicesViewModel>(x => x.ButtonSelection);
        public TransactionOption ButtonSelection
        {
            get { return _buttonSelection; }
            set
            {
                if (_buttonSelection == value)
                    return;

                _buttonSelection = value;
                NotifyPropertyChanged(_buttonSelectionEventArgs);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds Transactions for SelectedCustomer and does nothing when no customer is set. Of
        /// its parameters, only allowEnterScreen affects the result. That flag opens the add dialog
        /// when the customer has no pending invoices.
        /// </summary>
        private void RefreshTransactions(bool isActive, bool isDeleted, int locationID, bool allowEnterScreen)
        {
            if (this.SelectedCustomer != null)
            {
                List<DOPendingInvoiceDisplay> tranList = new List<DOPendingInvoiceDisplay>();


                // Each pending invoice costs one extra server call to fetch its product
                // transaction, so loading time grows with the number of invoices.
                List<DOCustomerInvoice> customerInvoiceList = CurrentClientHelper.ClientCustomers.GetCustomerInvoicesPendingByCustomerID(this.SelectedCustomer.CustomerID);

                foreach (DOCustomerInvoice customerInvoice in customerInvoiceList)
                {
                    // Add the transactions
                    DOProductTransaction prodTran = CurrentClientHelper.ClientProducts.GetProductTransactionByID(customerInvoice.ProductTransactionID);
                    {
                        // An invoice whose product transaction cannot be found gets no row, so it
                        // does not appear in the list.
                        if (prodTran != null)
                        {
                            DOPendingInvoiceDisplay temp = new DOPendingInvoiceDisplay();

                            // The InvoiceNumber column is filled from the numeric InvoiceID, not
                            // from a separate invoice number field.
                            temp.InvoiceNumber = customerInvoice.InvoiceID.ToString();
                            // The invoice date and order number come from the transaction object
                            // attached to the invoice. The total and transaction ID come from the
                            // transaction fetched above.
                            temp.InvoiceDate = customerInvoice.ProductTransactionObject.TransactionDate.ToShortDateString();
                            temp.OrderNumber = customerInvoice.ProductTransactionObject.OrderNumber;
                            temp.CustomerName = this.SelectedCustomer.CustomerDisplayName;
                            temp.Title = customerInvoice.Title;

                            // Always uses two decimals, a dot separator and no thousands grouping,
                            // whatever the user's culture. For example, 1234.5 becomes "$1234.50"
                            // and 0 becomes "$0.00".
                            temp.TransactionTotal = 
                                "$" + prodTran.TransactionTotal.ToString("0.00", CultureInfo.InvariantCulture); 
                                

                            temp.Reference = customerInvoice.Reference;
                            temp.DeliveryDate = customerInvoice.Delivery;
                            temp.DueDate = customerInvoice.DueDate.ToShortDateString();

                            temp.ProductTransactionID = prodTran.ProductTransactionID;
                            temp.InvoiceID = customerInvoice.InvoiceID;

                            tranList.Add(temp);
                        }
                    }
                }

                // Keeps the previously selected row so it can be found again after the list is
                // replaced. The new rows are new objects, so the match is made by InvoiceID rather
                // than by reference.
                DOPendingInvoiceDisplay tempTran = this.SelectedTransaction;

                Transactions = new ObservableCollection<DOPendingInvoiceDisplay>(tranList);

                if (tempTran != null)
                {
                    // For example, if invoice 42 was selected and is still pending, its new row is
                    // selected again. If it was deleted or is no longer pending, the selection is
                    // cleared here and then set to the first row below.
                    tempTran = Transactions.SingleOrDefault(x => x.InvoiceID == tempTran.InvoiceID);
                    if (tempTran != null)
                    {
                        this.SelectedTransaction = tempTran;
                    }
                    else
                    {
                        this.SelectedTransaction = null;
                    }
                }

                // This also covers the case where nothing was selected before the reload. An empty
                // list leaves SelectedTransaction null, which disables edit and delete.
                if (SelectedTransaction == null)
                {
                    SelectedTransaction = Transactions.FirstOrDefault();
                }

                // Default to adding a customer invoice
                if (allowEnterScreen == true)
                {
                    // Only an empty list opens the add dialog. The reload that follows a saved add
                    // gets a false flag, so the dialog does not reopen by itself.
                    if (Transactions.Count == 0)
                    {
                        AddCommand.Execute(true);
                    }
                }
            }
        }

        /// <summary>
        /// Allows conversion between the customer list grid and main customer page for a drill down
        /// </summary>
        private DOCustomer ConvertToDOCustomer(DOCustomerResult custResult)
        {
            // Copies identity, account, contact and audit fields one by one from the search
            // result. Any DOCustomer property not assigned here keeps its default value.
            DOCustomer customer = new DOCustomer();

            //Set all values manually
            customer.CustomerID = custResult.CustomerID;
            customer.CustomerIDNatural = custResult.CustomerIDNatural;
            customer.CustomerCode = custResult.CustomerCode;

            customer.CustomerAccountType = custResult.CustomerAccountType;
            customer.ContactDetailID = custResult.ContactDetailID;
            customer.ContactDetail = custResult.ContactDetail;

            customer.CreatedBy = custResult.CreatedBy;
            customer.CreatedByName = custResult.CreatedByName;
            customer.CreatedDate = custResult.CreatedDate;
            customer.Version = custResult.Version;

            return customer;
        }
        #endregion
    }
}
