/*
 * Holds the state for invoicing a customer's pending backorders: an invoice date that defaults to
 * the current time and a list of the pending backorders. Each property raises a change
 * notification only when it is given a different value; the class itself loads nothing.
 */
using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerBackorderInvoiceViewModel : InfViewModelBase
    {
        private DateTime _invoiceDate;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _invoiceDateEventArgs = InfObservableHelper.CreateArgs<CustomerBackorderInvoiceViewModel>(x => x.InvoiceDate);
        
        /// <summary>
        /// This stays null until a caller assigns a list.
        /// </summary>
        private List<DOCustomerBackorder> _pendingBackorders;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _pendingBackordersEventArgs = InfObservableHelper.CreateArgs<CustomerBackorderInvoiceViewModel>(x => x.PendingBackorders);

        #region INFO:: CONSTRUCTOR

        public CustomerBackorderInvoiceViewModel()
        {
            // Assigning through the property raises the change notification for the initial date.
            InvoiceDate = DateTime.Now;
        }

        #endregion // CONSTRUCTOR;

        #region INFO:: PROPERTIES

        public DateTime InvoiceDate
        {
            get { return _invoiceDate; }
            set
            {
                if (_invoiceDate == value)
                    return;

                _invoiceDate = value;

                NotifyPropertyChanged(_invoiceDateEventArgs);
            }
        }

        public List<DOCustomerBackorder> PendingBackorders
        {
            get { return _pendingBackorders; }
            // The comparison is by reference, so adding or removing items in the existing list
            // raises no notification.
            set
            {
                if (_pendingBackorders == value)
                    return;

                _pendingBackorders = value;

                NotifyPropertyChanged(_pendingBackordersEventArgs);
            }
        }

        #endregion // PROPERTIES
    }
}
