/*
 * Duplicates a customer invoice on the server after a yes/no confirmation, and can then open the
 * copy for editing. The source invoice is set either by assigning CurrentInvoice or by typing
 * InvoiceNumber, and the two setters feed each other. A number triggers a lookup that replaces
 * CurrentInvoice, and a new invoice copies its number and total back. OKCommand can run only once
 * both CurrentInvoice and CurrentCustomer are set. On success it closes the popup, broadcasts a
 * refresh message through the Mediator and, if the user asks, builds a
 * CustomerEnterInvoiceViewModel loaded with the new invoice and shows it in a dialog.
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
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerDuplicateInvoiceViewModel : InfViewModelBase
    {
        #region Members
        private DOCustomerInvoice _currentInvoice;
        /// <summary>
        /// Each setter raises PropertyChanged with these args, which are created once per type
        /// rather than on every change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentInvoiceEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.CurrentInvoice);
        
        private DOCustomerBase _currentCustomer;
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.CurrentCustomer);
        
        private string _invoiceNumber;
        public static readonly PropertyChangedEventArgs _invoiceNumberEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.InvoiceNumber);
        
        private decimal _invoiceValue;
        public static readonly PropertyChangedEventArgs _invoiceValueEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.InvoiceValue);
        
        private string _customerIDNatural;
        public static readonly PropertyChangedEventArgs _customerIDNaturalEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.CustomerIDNatural);

        private bool _updateCosts;
        public static readonly PropertyChangedEventArgs _updateCostsEventArgs = InfObservableHelper.CreateArgs<CustomerDuplicateInvoiceViewModel>(x => x.UpdateCosts);

        #endregion

        #region Constructor

        public CustomerDuplicateInvoiceViewModel()
        {
            // The can-execute delegate reads CanExecuteOKCommand on each query, so the command's
            // availability follows the current invoice and customer.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }

        #endregion Constructor

        #region Commands
        #region OKCommand
        private bool CanExecuteOKCommand => CurrentInvoice != null && CurrentCustomer != null;

        public SimpleCommand<object, object> OKCommand { get; private set; }
        private void ExecuteOKCommand()
        {
            try
            {
                // Nothing is duplicated unless the user answers Yes; any other answer returns with
                // the popup still open.
                var customDialogResults = _messageBoxService.ShowYesNo(string.Format("Are you sure you want to duplicate invoice {0}?", CurrentInvoice.InvoiceNumber), CustomDialogIcons.Question);
                if (customDialogResults == CustomDialogResults.Yes)
                {
                    // UpdateCosts is passed straight to the server call, and the returned object
                    // supplies the new invoice's ID and number.
                    var newInvoice = CurrentClientHelper.ClientCustomers.DuplicateCustomerInvoice(CurrentInvoice.InvoiceID, CurrentCustomer.CustomerID, UpdateCosts);
                    // The popup is closed and the invoice list refresh is broadcast before the
                    // second question, so the copy is listed even if the user declines to edit it.
                    CloseActivePopUpCommand.Execute(true);
                    Mediator.Instance.NotifyColleagues("Customers.RefreshManageInvoicesMessage", true);
                    var confirmResult = _messageBoxService.ShowYesNo(string.Format("The Invoice was duplicated successfully. New Invoice # {0}{1}{1}Would you like to edit the invoice now?", newInvoice.InvoiceNumber, System.Environment.NewLine), CustomDialogIcons.Question);
                    if (confirmResult == CustomDialogResults.Yes)
                    {
                        CustomerEnterInvoiceViewModel editInvoiceVM = null;
                        // Every call in this block loads data from the server. The wait cursor
                        // stays up until the edit view model is populated and is released before
                        // the dialog opens.
                        using (new WaitCursor())
                        {
                            editInvoiceVM = new CustomerEnterInvoiceViewModel();
                            // The new invoice is read again by ID, and its ProductTransactionID
                            // then selects the lines loaded below.
                            editInvoiceVM.CurrentInvoice = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByInvoiceID(newInvoice.InvoiceID);
                            var transactionLines = CurrentClientHelper.ClientProducts.GetProductTransactionLinesByTransactionID(editInvoiceVM.CurrentInvoice.ProductTransactionID);
                            editInvoiceVM.TransactionLines = new ObservableCollection<DOProductTransactionLine>(transactionLines);

                            // AddNewTransactionLine runs after the loaded lines are assigned, and
                            // tax totals are recalculated over them before the dialog binds.
                            editInvoiceVM.AddNewTransactionLine();
                            editInvoiceVM.CalculateTaxTotals();
                            editInvoiceVM.ChargeToVM = new ProductLocationContactViewModel();
                            editInvoiceVM.ChargeToVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(editInvoiceVM.CurrentInvoice.ChargeToContactDetailID);
                            editInvoiceVM.DeliveryVM = new ProductLocationContactViewModel();
                            editInvoiceVM.DeliveryVM.ContactDetail = CurrentClientHelper.ClientSecurity.GetContactDetail(editInvoiceVM.CurrentInvoice.DeliveryContactDetailID);
                            // The from-location is matched against the source invoice's
                            // transaction, not the copy's. SingleOrDefault leaves it null when
                            // nothing matches and throws when several match, which the catch below
                            // reports.
                            editInvoiceVM.SelectedFromLocation = editInvoiceVM.Locations.SingleOrDefault(x => x.ProductLocationID == CurrentInvoice.ProductTransactionObject.LocationFromID);
                        }
                        _uiVisualizerService.ShowDialog("Common.GenericWindow", editInvoiceVM);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the confirmation, the duplicate call or the edit setup end up
                // here. Each is passed to ExceptionHelper, then shown to the user and logged as a
                // program fault.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ProgramFault);
            }
        }
        #endregion  OKCommand
        #endregion Commands


        #region Properties

        public DOCustomerInvoice CurrentInvoice
        {
            get { return _currentInvoice; }
            set
            {
                if (_currentInvoice == value)
                {
                    return;
                }

                _currentInvoice = value;
                // The copy into InvoiceNumber and InvoiceValue happens before this property's own
                // notification. A null invoice leaves both at their previous values.
                ConvertDataModelToViewModel();
                NotifyPropertyChanged(_currentInvoiceEventArgs);
            }
        }

        public DOCustomerBase CurrentCustomer
        {
            get { return _currentCustomer; }
            set
            {
                if (_currentCustomer == value)
                {
                    return;
                }

                _currentCustomer = value;
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public string InvoiceNumber
        {
            get { return _invoiceNumber; }
            set
            {
                // This guard ends the setter cycle. Typing A fetches invoice A, setting
                // CurrentInvoice copies A back here, and the equal value returns without a second
                // lookup. If the fetched invoice carries a different number, one more lookup runs.
                if (_invoiceNumber == value)
                {
                    return;
                }

                _invoiceNumber = value;
                GetQuote();
                NotifyPropertyChanged(_invoiceNumberEventArgs);
            }
        }

        public decimal InvoiceValue
        {
            get { return _invoiceValue; }
            set
            {
                if (_invoiceValue == value)
                {
                    return;
                }

                _invoiceValue = value;
                NotifyPropertyChanged(_invoiceValueEventArgs);
            }
        }

        public string CustomerIDNatural
        {
            get { return _customerIDNatural; }
            set
            {
                if (_customerIDNatural == value)
                {
                    return;
                }

                _customerIDNatural = value;
                NotifyPropertyChanged(_customerIDNaturalEventArgs);
            }
        }

        public bool UpdateCosts
        {
            get { return _updateCosts; }
            set
            {
                if (_updateCosts == value)
                {
                    return;
                }

                _updateCosts = value;
                NotifyPropertyChanged(_updateCostsEventArgs);
            }
        }

        #endregion

        #region Methods

        private void ConvertDataModelToViewModel()
        {
            if (CurrentInvoice != null)
            {
                InvoiceNumber = CurrentInvoice.InvoiceNumber;
                InvoiceValue = CurrentInvoice.Total;
            }
        }

        private void GetQuote()
        {
            // Blank or whitespace input skips the lookup and keeps the previous CurrentInvoice.
            // Any other input replaces it with the lookup result, even a null one, and a null
            // result disables OKCommand.
            if (!String.IsNullOrWhiteSpace(_invoiceNumber))
            {
                CurrentInvoice = CurrentClientHelper.ClientCustomers.GetCustomerInvoiceByInvoiceNumber(_invoiceNumber);
            }
        }
        #endregion
    }
}
