/*
 * Lets the user pick one product from a customer's products. The constructor loads the customer's
 * products right away for the given customer id, wraps them in an observable list and sets the
 * screen title. OK is enabled only while a product is selected. Running OK closes the popup and
 * then the workspace, and the chosen item stays in SelectedCustomerProduct. If a close throws, the
 * error is checked, shown in a message box and audited rather than thrown.
 */
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Infusion.ViewModels
{
    public class CustomerProductLookupViewModel : InfViewModelBase
    {
        #region Data

        // Products of the customer
        private ObservableCollection<DOCustomerProduct> _customerProducts;

        public static readonly PropertyChangedEventArgs _customerProductsEventArgs = InfObservableHelper.CreateArgs<CustomerProductLookupViewModel>(x => x.CustomerProducts);

        // Selected DOCustomerProduct
        private DOCustomerProduct _selectedCustomerProduct;

        public static readonly PropertyChangedEventArgs _selectedCustomerProductEventArgs = InfObservableHelper.CreateArgs<CustomerProductLookupViewModel>(x => x.SelectedCustomerProduct);
        #endregion

        #region 1. CEG

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerProductLookupViewModel"/> class.
        /// </summary>
        public CustomerProductLookupViewModel(Int32 customerID)
        {

            // Construct OK command
            OKCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteOKCommand, x => ExecuteOKCommand());

            // Set screen / view caption
            base.DisplayName = "Customer Product Lookup";

            // This call runs inside the constructor with no try/catch, so if it throws, the
            // exception leaves the constructor and no view model is created. An empty result gives
            // an empty list, and OK then stays disabled because nothing can be selected.
            List<DOCustomerProduct> CustomerProducts = CurrentClientHelper.ClientCustomers.GetCustomerProducts(customerID);
            // Set view model list
            this.CustomerProducts = new ObservableCollection<DOCustomerProduct>(CustomerProducts);
        }

        #endregion

        #region 2. Properties

        /// <summary>
        /// The OK command's CanExecute delegate evaluates this: a null selection disables OK, and
        /// any selected product enables it.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                return (SelectedCustomerProduct != null);
            }
        }

        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        /// <summary>
        /// Both close commands run in order. If closing the popup throws, the workspace close is
        /// skipped and only the error message appears.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                //check if popup is opened then close it
                CloseActivePopUpCommand.Execute(true);
                // Passes true like the popup close. The selection is not cleared, so
                // SelectedCustomerProduct still holds the chosen product after both closes.
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AuditComponentUI);
            }
        }

        /// <summary>
        /// Filled once by the constructor. Assigning a new collection notifies bindings but does
        /// not clear SelectedCustomerProduct, which can then refer to an item that is no longer in
        /// the list.
        /// </summary>
        public ObservableCollection<DOCustomerProduct> CustomerProducts
        {
            get
            {
                return _customerProducts;
            }
            set
            {
                // If same value - exit
                if (_customerProducts == value)
                    return;

                // Assignm value
                _customerProducts = value;

                // Notify interested parties
                NotifyPropertyChanged(_customerProductsEventArgs);
            }
        }

        /// <summary>
        /// Setting null here makes CanExecuteOKCommand return false, and any non-null value makes
        /// it return true.
        /// </summary>
        public DOCustomerProduct SelectedCustomerProduct
        {
            get
            {
                return _selectedCustomerProduct;
            }
            set
            {
                // If reference has been assigned then return
                if (_selectedCustomerProduct == value)
                    return;

                // Assign value
                _selectedCustomerProduct = value;

                // Notify interest parties
                NotifyPropertyChanged(_selectedCustomerProductEventArgs);
            }
        }
        #endregion
    }
}
