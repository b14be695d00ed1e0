/*
 * Lists a chosen customer's pending quotes and lets the user add, edit, delete or duplicate them,
 * each in a modal dialog. Setting SelectedCustomer drives everything: it calls RefreshQuotes,
 * which reloads PendingQuotes from the service, restores or picks a SelectedQuote, and opens the
 * add dialog when the customer has no pending quotes. The add, edit and delete paths, and the
 * mediator sink, all end in RefreshQuotes so the list reflects the service after each change. Each
 * command handler catches exceptions, shows the message and logs it to the client audit service
 * instead of letting it escape to the UI.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class CustomerPendingQuotesViewModel : InfViewModelBase
    {
        #region Fields

        // PendingQuotes
        private ObservableCollection<DOCustomerQuote> _pendingQuotes;
        /// <summary>
        /// Built once per class from the property expression and reused by the PendingQuotes
        /// setter, so no new event args are created on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _pendingQuotesEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingQuotesViewModel>(x => x.PendingQuotes);

        // SelectedQuote
        private DOCustomerQuote _selectedQuote;
        public static readonly PropertyChangedEventArgs _selectedQuoteEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingQuotesViewModel>(x => x.SelectedQuote);

        // SelectedCustomer
        private DOCustomer _selectedCustomer;
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingQuotesViewModel>(x => x.SelectedCustomer);

        // CustomerCode
        private string _customerCode;
        public static readonly PropertyChangedEventArgs _customerCodeEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingQuotesViewModel>(x => x.CustomerCode);

        #endregion

        #region Constructor

        /// <summary>
        /// Each command pairs a CanExecute property with an Execute method; the command parameter
        /// is ignored by every lambda here.
        /// </summary>
        public CustomerPendingQuotesViewModel()
        {
            AddQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteAddQuoteCommand, x => ExecuteAddQuoteCommand());
            DeleteQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteQuoteCommand, x => ExecuteDeleteQuoteCommand());
            EditQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteEditQuoteCommand, x => ExecuteEditQuoteCommand());
            SwapCommand = new SimpleCommand<object, object>(x => CanExecuteSwapCommand, x => ExecuteSwapCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            DuplicateQuoteCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateQuoteCommand, x => ExecuteDuplicateQuoteCommand());
            DisplayName = "Customer Prepare Quote";
        }

        #endregion

        #region Properties
        
        // AddQuoteCommand
        private bool CanExecuteAddQuoteCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> AddQuoteCommand { get; private set; }

        /// <summary>
        /// Builds a new quote tied to SelectedCustomer and a prepare-quote view model with copied
        /// contacts, then shows it modally; SelectedCustomer must be non-null or the first line
        /// throws into the catch block.
        /// </summary>
        private void ExecuteAddQuoteCommand()
        {
            try
            {
                DOCustomer customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(SelectedCustomer.CustomerID);
                // The same audit number is written to both the new quote and the view model's
                // transaction so the two stay matched.
                int auditnum = CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.Quote15A);
                CustomerPrepareQuoteViewModel vm = new CustomerPrepareQuoteViewModel();
                DOCustomerQuote newquote = CurrentClientHelper.ClientCustomers.CreateCustomerQuote();
                newquote.CustomerID = customer.CustomerID;
                newquote.CustomerObject = customer;
                newquote.AuditNumber = auditnum;
                vm.CurrentQuote = newquote;
                vm.CurrentQuote.Name = customer.ContactDetail.FullName;
                vm.CurrentTransaction.AuditNumber = auditnum;

                //Get the Delivery Contact Details
                var assoccontacts =
                    CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(Infusion.CommonUtilities.AssociatedContactType.Customer,
                                                                                                SelectedCustomer.CustomerID, false);

                // SingleOrDefault returns null when no associated contact is the default, and
                // throws if more than one is, which ends up in the catch block.
                var defaultcontact = assoccontacts.SingleOrDefault(x => x.ContactDetailObject.IsDefault);

                vm.DeliveryVM.ContactDetail = (defaultcontact == null)
                    ? CurrentClientHelper.ClientSecurity.CreateContactDetail()
                    : defaultcontact.ContactDetailObject.DeepClone();
                // The delivery contact is a clone or a fresh object; its ID and version are zeroed
                // so it no longer carries the identity of the contact it was copied from.
                vm.DeliveryVM.ContactDetail.ContactDetailID = 0;
                vm.DeliveryVM.ContactDetail.Version = 0;

                //Set the charge to Contact Detail
                vm.ChargeToVM.ContactDetail = customer.ContactDetail.DeepClone();
                // Same reset as for the delivery contact, applied to the clone of the customer's
                // own contact.
                vm.ChargeToVM.ContactDetail.ContactDetailID = 0;
                vm.ChargeToVM.ContactDetail.Version = 0;

                // Called after the quote and contacts are set, so the dialog opens with a
                // transaction line ready for entry.
                vm.AddNewTransactionLine();

                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                // ShowDialog returns a nullable bool; the list is reloaded only when it is true,
                // so cancelling or closing the window leaves PendingQuotes unchanged.
                if (result.HasValue && result.Value) // this is the btnok being clicked
                {
                    //refresh the list
                    RefreshQuotes(0, false);
                }
            }
            catch (Exception ex)
            {
                // Shared error pattern for every handler in this class: check the exception type,
                // show its message, then log it under the client category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // EditQuoteCommand
        private bool CanExecuteEditQuoteCommand
        {
            get { return SelectedQuote != null; }
        }
        public SimpleCommand<object, object> EditQuoteCommand { get; private set; }

        /// <summary>
        /// Reloads the selected quote from the service by QuoteID rather than editing the list
        /// instance, then rebuilds lines, totals, contacts and location before showing the dialog.
        /// </summary>
        private void ExecuteEditQuoteCommand()
        {
            try
            {
                if (SelectedQuote != null)
                {
                    var vm = new CustomerPrepareQuoteViewModel();
 
                    // Bind the correct quote object to the view model
                    DOCustomerQuote quote = CurrentClientHelper.ClientCustomers.GetCustomerQuoteByQuoteID(SelectedQuote.QuoteID);

                    // A null quote from the service ends the method silently, with no message and
                    // no refresh.
                    if (quote != null)
                    {
                        if (quote.ProductTransactionObject != null)
                        {
                            vm.CurrentQuote = quote;

                            // Bind the exist transaction lines to the view model
                            var lines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(vm.CurrentQuote.ProductTransactionID);
                            // Existing lines are bound first so the extra line from
                            // AddNewTransactionLine is appended after them and CalculateTaxTotals
                            // sees the full set.
                            vm.TransactionLines = new ObservableCollection<DOProductTransactionLine>(lines);
                            vm.AddNewTransactionLine();
                            vm.CalculateTaxTotals();
                            
                            // Populate Charge To 
                            vm.ChargeToVM = new ProductLocationContactViewModel();
                            // Charge-to and delivery contacts are fetched by the IDs stored on the
                            // quote, each into a fresh ProductLocationContactViewModel.
                            vm.ChargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(quote.ChargeToContactDetailID);

                            // Populate Shipping Info
                            vm.DeliveryVM = new ProductLocationContactViewModel();
                            vm.DeliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(quote.DeliveryContactDetailID);
                            // Matches the transaction's source location by ID; if none of
                            // vm.Locations matches, SelectedFromLocation is null.
                            vm.SelectedFromLocation = vm.Locations.SingleOrDefault(x => x.ProductLocationID == quote.ProductTransactionObject.LocationFromID);

                            _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);

                            // Unlike the add path, the list is reloaded whatever the dialog
                            // returns.
                            RefreshQuotes(0, false);
                        }
                        else
                        {
                            string errorMessage = "Could not retrieve associated transaction";
                            // The message uses the list's SelectedQuote values, not the reloaded
                            // quote, for the number and transaction ID.
                            string eventMessage = string.Format("Customer Quote ({0}) contains invalid ProductTransactionID ({1})", SelectedQuote.QuoteNumber, SelectedQuote.ProductTransactionID);

                            _messageBoxService.ShowWarning(errorMessage);
                            CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Warning, EventCategory.DataError, errorMessage, eventMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // DeleteQuoteCommand
        private bool CanExecuteDeleteQuoteCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> DeleteQuoteCommand { get; private set; }

        private void ExecuteDeleteQuoteCommand()
        {
            try
            {
                // The confirmation is shown only when a quote is selected; the && short-circuit
                // means a null selection does nothing.
                if (SelectedQuote != null && _messageBoxService.ShowYesNo("Are you sure you want to delete the selected quote?",
                        CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientCustomers.DeleteCustomerQuote(SelectedQuote);
                    // Clearing the selection before refreshing stops RefreshQuotes from looking up
                    // the deleted quote; it then selects the first remaining pending quote, or
                    // null if none is left.
                    SelectedQuote = null;
                    RefreshQuotes(0, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // SwapCommand
        private bool CanExecuteSwapCommand
        {
            get { return false; }
        }
        public SimpleCommand<object, object> SwapCommand { get; private set; }

        private void ExecuteSwapCommand()
        {
        }

        // CancelCommand
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                // Closes the workspace with false as the parameter; nothing is saved here.
                CloseWorkSpaceCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // DoubleClickCommand
        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                if (SelectedQuote != null)
                {
                    // Delegates to the edit command so a double-click and the edit button share
                    // one path; the true argument is not read by that command's lambda.
                    EditQuoteCommand.Execute(true); //DoubleClick will Edit Quote
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // DuplicateQuoteCommand
        private bool CanExecuteDuplicateQuoteCommand
        {
            get { return SelectedQuote != null; }
        }
        public SimpleCommand<object, object> DuplicateQuoteCommand { get; private set; }

        /// <summary>
        /// Passes only the selected quote's number to the duplicate dialog; the list is not
        /// reloaded afterwards.
        /// </summary>
        private void ExecuteDuplicateQuoteCommand()
        {
            try
            {
                var vm = new CustomerDuplicateQuoteViewModel();
                vm.QuoteNumber = SelectedQuote.QuoteNumber;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // PendingQuotes
        public ObservableCollection<DOCustomerQuote> PendingQuotes
        {
            get { return _pendingQuotes; }
            set
            {
                // Reference comparison: assigning the same collection raises no notification,
                // while a new collection always does.
                if (_pendingQuotes == value)
                    return;

                _pendingQuotes = value;
                NotifyPropertyChanged(_pendingQuotesEventArgs);
            }
        }

        // SelectedQuote
        public DOCustomerQuote SelectedQuote
        {
            get { return _selectedQuote; }
            set
            {
                if (_selectedQuote == value)
                    return;

                _selectedQuote = value;
                NotifyPropertyChanged(_selectedQuoteEventArgs);
            }
        }

        // SelectedCustomer
        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                // Only a different customer object triggers the notification and reload below.
                if (_selectedCustomer == value)
                    return;

                _selectedCustomer = value;
                NotifyPropertyChanged(_selectedCustomerEventArgs);
                // Passing true means choosing a customer with no pending quotes immediately opens
                // the add-quote dialog.
                RefreshQuotes(0, true);

            }
        }

        // CustomerCode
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

        #endregion

        #region Private Function

        /// <summary>
        /// Does nothing without a selected customer; otherwise it replaces PendingQuotes, reselects
        /// a quote and may start the add flow. The locationID argument is not read.
        /// </summary>
        private void RefreshQuotes(int locationID, bool allowEnterScreen)
        {
            if (SelectedCustomer != null)
            {
                PendingQuotes = new ObservableCollection<DOCustomerQuote>(
                    CurrentClientHelper.ClientCustomers.GetPendingQuotesByCustomerID(SelectedCustomer.CustomerID));

                var tempQuote = SelectedQuote;
                if (tempQuote != null)
                {
                    // Swaps the selection to the reloaded instance with the same QuoteID; for
                    // example, if quote 7 was selected and the new list holds quote 7, that new
                    // object becomes SelectedQuote.
                    tempQuote = _pendingQuotes.SingleOrDefault(x => x.QuoteID == tempQuote.QuoteID);

                    if (tempQuote != null)
                    {
                        SelectedQuote = tempQuote;
                    }
                }

                // If no quote was selected the attempt to find one, otherwise the selected quote would not refresh
                if (SelectedQuote == null)
                {
                    // Falls back to the first pending quote, or leaves the selection null when the
                    // list is empty.
                    SelectedQuote = _pendingQuotes.FirstOrDefault();
                }

                // If no pending quotes were found then launch add quote
                if (allowEnterScreen && _pendingQuotes.Count == 0)
                {
                    // This runs only when allowEnterScreen is true; the add handler's own refresh
                    // passes false, so an empty list cannot reopen the dialog in a loop.
                    AddQuoteCommand.Execute(true);
                }
            }
        }



        // Customers.RefreshPendingQuotesMessage
        [MediatorMessageSink("Customers.RefreshPendingQuotesMessage")]
        private void Customers_RefreshQuotesMessageSink(bool dummy)
        {
            // Lets other view models request a reload through the mediator; the bool payload is
            // not read.
            RefreshQuotes(0, false);
        }

        #endregion
    }
}
