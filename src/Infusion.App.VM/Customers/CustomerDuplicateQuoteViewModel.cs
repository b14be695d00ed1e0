/*
 * Lets a user copy an existing customer quote to a chosen customer, and then optionally open the
 * copy in the quote editor. Setting QuoteNumber or CurrentQuote triggers a chain: QuoteNumber
 * loads the quote through GetQuote, and CurrentQuote copies its number and total back through
 * ConvertDataModelToViewModel. The equality checks in these setters are what end that chain.
 * OKCommand becomes usable once both CurrentQuote and CurrentCustomer are set. Its handler asks
 * for confirmation, duplicates the quote on the server, closes the popup and broadcasts a refresh
 * message. If the user agrees, it then builds a CustomerPrepareQuoteViewModel from the new quote
 * and shows it as a dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;

namespace Infusion.ViewModels
{
    public class CustomerDuplicateQuoteViewModel : InfViewModelBase
    {
        /// <summary>
        /// The can-execute lambda reads CanExecuteOKCommand on each query, so the button's state
        /// follows the two bound properties without extra wiring.
        /// </summary>
        public CustomerDuplicateQuoteViewModel()
        {
            // Main View Model Commands..
            OKCommand = new SimpleCommand<object, object>(
                   x => CanExecuteOKCommand,
                   x => ExecuteOKCommand());
        }

        #region CanExecuteCommands

        /// <summary>
        /// Both the source quote and the target customer are needed, because ExecuteOKCommand reads
        /// QuoteID and CustomerID from them.
        /// </summary>
        bool CanExecuteOKCommand
        {
            get { return CurrentQuote != null && CurrentCustomer != null; }
        }

        #endregion CanExecuteCommands


        #region Commands

        public SimpleCommand<object, object> OKCommand { get; private set; }

        #endregion Commands

        #region CommandMethods

        /// <summary>
        /// Everything runs inside one try block. A failure at any step, including after the
        /// duplicate already exists on the server, ends in an error box and a log entry.
        /// </summary>
        void ExecuteOKCommand()
        {
            try
            {
                if (_messageBoxService.ShowYesNo(string.Format("Are you sure you want to duplicate quote {0}?", CurrentQuote.QuoteNumber), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // Passes the source quote ID, the target customer ID and the UpdateCosts flag,
                    // and gets back the newly created quote.
                    var newQuote = CurrentClientHelper.ClientCustomers.DuplicateCustomerQuote(CurrentQuote.QuoteID, CurrentCustomer.CustomerID, UpdateCosts);

                    //Close this popup
                    CloseActivePopUpCommand.Execute(true);

                    //Notify colleagues of pending quote update
                    Mediator.Instance.NotifyColleagues("Customers.RefreshPendingQuotesMessage", true);

                    // By this point the popup is closed and the pending-quote list has been told
                    // to refresh, so answering No still leaves the duplicate saved.
                    if (_messageBoxService.ShowYesNo(string.Format("The Quote was duplicated successfully. New Quote # {0}{1}{1}Would you like to edit the quote now?", newQuote.QuoteNumber, Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                    {
                        // The editor is opened in AddMode even though the quote it receives
                        // already exists.
                        var CustomerToDoQuoteViewModel = new CustomerPrepareQuoteViewModel();
                        CustomerToDoQuoteViewModel.CurrentViewMode = ViewMode.AddMode;

                        if (newQuote != null)
                        {
                            // When the new quote has no transaction object attached, no editor is
                            // opened; the user gets a warning and the event is logged instead.
                            if (newQuote.ProductTransactionObject != null)
                            {
                                CustomerToDoQuoteViewModel.CurrentQuote = newQuote;
                                // Lines are fetched by the new quote's ProductTransactionID and
                                // wrapped in a fresh ObservableCollection. AddNewTransactionLine
                                // and CalculateTaxTotals run only after TransactionLines has been
                                // assigned.
                                var lines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(CustomerToDoQuoteViewModel.CurrentQuote.ProductTransactionID);
                                CustomerToDoQuoteViewModel.TransactionLines = new System.Collections.ObjectModel.ObservableCollection<DataObjects.Products.DOProductTransactionLine>(lines);
                                CustomerToDoQuoteViewModel.AddNewTransactionLine();
                                CustomerToDoQuoteViewModel.CalculateTaxTotals();

                                CustomerToDoQuoteViewModel.ChargeToVM = new ProductLocationContactViewModel();
                                // The charge-to and delivery contacts each get their own
                                // ProductLocationContactViewModel, filled from the contact detail
                                // IDs stored on the new quote.
                                CustomerToDoQuoteViewModel.ChargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(newQuote.ChargeToContactDetailID);

                                CustomerToDoQuoteViewModel.DeliveryVM = new ProductLocationContactViewModel();
                                CustomerToDoQuoteViewModel.DeliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(newQuote.DeliveryContactDetailID);

                                // SingleOrDefault returns null when no entry in Locations matches
                                // LocationFromID. It throws when more than one matches, and the
                                // catch below reports that.
                                CustomerToDoQuoteViewModel.SelectedFromLocation = CustomerToDoQuoteViewModel.Locations.SingleOrDefault(x => x.ProductLocationID == newQuote.ProductTransactionObject.LocationFromID);

                                // The dialog is modal, so this handler does not return until the
                                // editor window is closed.
                                _uiVisualizerService.ShowDialog("Common.GenericWindow", CustomerToDoQuoteViewModel);
                            }
                            else
                            {
                                // The detailed text, with the quote number and transaction ID,
                                // goes only into the audit log; the user sees the shorter warning.
                                var message = string.Format("Customer Quote ({0}) contains invalid ProductTransactionID ({1})", newQuote.QuoteNumber, newQuote.ProductTransactionID);

                                _messageBoxService.ShowWarning("Could not retrieve associated transaction");
                                CurrentClientHelper.ClientAudit.LogEvent(EventLogEntryTypeInfusion.Warning, EventCategory.DataAccessSqlLayer, "Could not retrieve associated transaction", message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // After the GlobalException type check, the message is shown to the user and the
                // exception is logged under the UserInterface category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion CommandMethods

        #region BindableProperties

        /// <summary>
        /// The setter stores the quote before calling ConvertDataModelToViewModel, so the nested
        /// QuoteNumber assignment sees the new value. The CurrentQuote change notification is
        /// raised last.
        /// </summary>
        public DOCustomerQuote CurrentQuote
        {
            get { return _currentQuote; }
            set
            {
                if (_currentQuote == value)
                    return;

                _currentQuote = value;
                // This sets QuoteNumber, which can call GetQuote and assign CurrentQuote again.
                // The loop stops once the quote number it sets equals the stored one and the
                // QuoteNumber setter returns early.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentQuoteEventArgs);
            }
        } private DOCustomerQuote _currentQuote = null;
        public static readonly PropertyChangedEventArgs _currentQuoteEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.CurrentQuote);

        public DOCustomerBase CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                if (_currentCustomer == value)
                    return;

                _currentCustomer = value;

                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        } private DOCustomerBase _currentCustomer = null;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.CurrentCustomer);

        /// <summary>
        /// Assigning a different number starts a server lookup before the change notification
        /// fires. When the user enters a number, the loaded quote's own number is written back here
        /// and hits the early return.
        /// </summary>
        public string QuoteNumber
        {
            get { return _quoteNumber; }
            set
            {
                if (_quoteNumber == value)
                    return;

                _quoteNumber = value;

                GetQuote();

                NotifyPropertyChanged(_quoteNumberEventArgs);

            }
        } private string _quoteNumber = null;
        public static readonly PropertyChangedEventArgs _quoteNumberEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.QuoteNumber);

        public decimal QuoteValue
        {
            get { return _quoteValue; }
            set
            {
                if (_quoteValue == value)
                    return;

                _quoteValue = value;

                NotifyPropertyChanged(_quoteValueEventArgs);
            }
        } private decimal _quoteValue = 0;
        public static readonly PropertyChangedEventArgs _quoteValueEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.QuoteValue);

        public string CustomerIDNatural
        {
            get { return _customerIDNatural; }
            set
            {
                if (_customerIDNatural == value)
                    return;

                _customerIDNatural = value;

                NotifyPropertyChanged(_customerIDNaturalEventArgs);
            }
        } private string _customerIDNatural = string.Empty;
        public static readonly PropertyChangedEventArgs _customerIDNaturalEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.CustomerIDNatural);

        /// <summary>
        /// The value is not used locally; it is passed unchanged to DuplicateCustomerQuote.
        /// </summary>
        public bool UpdateCosts
        {
            get { return _updateCosts; }
            set
            {
                if (_updateCosts == value)
                    return;

                _updateCosts = value;

                NotifyPropertyChanged(_updateCostsEventArgs);
            }
        } private bool _updateCosts = false;
        public static readonly PropertyChangedEventArgs _updateCostsEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateQuoteViewModel>(x => x.UpdateCosts);

        #endregion BindableProperties

        #region UpdateData Methods

        /// <summary>
        /// A null quote leaves QuoteNumber and QuoteValue holding their previous values.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            if (CurrentQuote != null)
            {
                QuoteNumber = CurrentQuote.QuoteNumber;
                QuoteValue = CurrentQuote.Total;
            }
        }

        #endregion UpdateData Methods

        #region Helpers

        void GetQuote()
        {
            // A null, empty or whitespace number skips the lookup and keeps the current quote. Any
            // other number replaces CurrentQuote with whatever the service returns for it.
            if (!string.IsNullOrWhiteSpace(_quoteNumber))
            {
                CurrentQuote = CurrentClientHelper.ClientCustomers.GetCustomerQuoteByQuoteNumber(_quoteNumber);
            }
        }

        #endregion Helpers
    }
}
