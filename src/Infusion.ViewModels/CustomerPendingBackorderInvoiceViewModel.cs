/*
 * Holds an invoice date, a list of pending customer backorders and a multi-selection of them, and
 * turns the selection into invoices on command. The process command is enabled only while at least
 * one backorder is selected. After the user confirms, the selected backorders and the date go to
 * the customer service in one call, and the popup closes if that call does not throw. Errors are
 * shown and logged, and the popup stays open.
 */
using System;
using System.Collections.ObjectModel;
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
    public class CustomerPendingBackorderInvoiceViewModel : InfViewModelBase
    {
        #region Fields
        // InvoiceDate
        private DateTime _invoiceDate;
        public static readonly System.ComponentModel.PropertyChangedEventArgs
            _invoiceDateEventArgs = InfObservableHelper.CreateArgs<CustomerPendingBackorderInvoiceViewModel>(x => x.InvoiceDate);

        // PendingBackorders
        private AddRangeObservableCollection<DOCustomerBackorder> _pendingBackorders;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _pendingBackordersEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingBackorderInvoiceViewModel>(x => x.PendingBackorders);

        // SelectedBackorders
        private ObservableCollection<DOCustomerBackorder> _selectedBackorders = new ObservableCollection<DOCustomerBackorder>();
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedBackordersEventArgs =
            InfObservableHelper.CreateArgs<CustomerPendingBackorderInvoiceViewModel>(x => x.SelectedBackorders);

        // SelectedBackorder
        private DOCustomerBackorder _selectedBackorder;
        public static readonly System.ComponentModel.PropertyChangedEventArgs
            _selectedBackorderEventArgs = InfObservableHelper.CreateArgs<CustomerPendingBackorderInvoiceViewModel>(x => x.SelectedBackorder);
        #endregion

        #region Constructor
        public CustomerPendingBackorderInvoiceViewModel()
        {
            ProcessSelectedCommand = new SimpleCommand<object, object>(x => CanExecuteProcessSelectedCommand, x => ExecuteProcessSelectedCommand());
        }
        #endregion

        #region Properties

        // ProcessSelectedCommand
        private bool CanExecuteProcessSelectedCommand
        {
            // Disabled for a null or empty selection; for example, with two selected backorders
            // Count is 2 and the command is enabled.
            get { return SelectedBackorders != null && SelectedBackorders.Count > 0; }
        }
        public SimpleCommand<object, object> ProcessSelectedCommand { get; private set; }

        private void ExecuteProcessSelectedCommand()
        {
            try
            {
                // Nothing is sent unless the user answers Yes.
                if (_messageBoxService.ShowYesNo("Are you sure you wish to process the selected backorders?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // ToList passes a snapshot of the selection. InvoiceDate is sent as it
                    // currently stands, which is default(DateTime) if it was never set.
                    CurrentClientHelper.ClientCustomers.GenerateInvoicesFromFilledBackorders(SelectedBackorders.ToList(), InvoiceDate);
                    // Reached only when invoice generation returns normally; an exception skips
                    // the close and goes to the catch block.
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        // InvoiceDate
        public DateTime InvoiceDate
        {
            get { return _invoiceDate; }
            set
            {
                // DateTime compares by value, so setting the same date again raises no
                // notification.
                if (_invoiceDate == value)
                    return;

                _invoiceDate = value;
                NotifyPropertyChanged(_invoiceDateEventArgs);
            }
        }

        // PendingBackorders
        public AddRangeObservableCollection<DOCustomerBackorder> PendingBackorders
        {
            get { return _pendingBackorders; }
            set
            {
                if (_pendingBackorders == value)
                    return;

                _pendingBackorders = value;
                NotifyPropertyChanged(_pendingBackordersEventArgs);
                // Replacing the list clears the single selection after the list change is
                // announced; SelectedBackorders is left as it is.
                SelectedBackorder = null;
            }
        }


        // SelectedBackorders
        public ObservableCollection<DOCustomerBackorder> SelectedBackorders
        {
            get { return _selectedBackorders; }
            set
            {
                // Reference comparison, so only a different collection object raises the
                // notification.
                if (_selectedBackorders == value)
                    return;

                _selectedBackorders = value;
                NotifyPropertyChanged(_selectedBackordersEventArgs);
            }
        }

        // SelectedBackorder
        public DOCustomerBackorder SelectedBackorder
        {
            get { return _selectedBackorder; }
            set
            {
                if (_selectedBackorder == value)
                    return;

                _selectedBackorder = value;
                NotifyPropertyChanged(_selectedBackorderEventArgs);
            }
        }
        #endregion

    }
}
