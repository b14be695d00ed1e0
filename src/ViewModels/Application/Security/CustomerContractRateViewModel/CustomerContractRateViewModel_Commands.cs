/*
 * Commands for one customer's list of contract rates: add, edit, delete, and a double-click that
 * forwards to edit. The constructor links each command to its CanExecute property and Execute
 * method, and stores the customer ID that the add path and the ContractRates property use. Add and
 * edit show an AddEditCustomerContractRateViewModel as a modal dialog. On a true result they set
 * ContractRates to null; delete does the same after a Yes confirmation. Each Execute method
 * catches any exception, checks its type, shows its message and logs it.
 */
using System;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.BFClient;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Cinch;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    public partial class CustomerContractRateViewModel : InfViewModelBase
    {
        /// <summary>
        /// The customer ID is used for two things: creating a new rate, and loading the list
        /// through the lazy ContractRates getter.
        /// </summary>
        public CustomerContractRateViewModel(int customerID)
            : base()
        {
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
            DeleteContractRateCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteContractRateCommand, x => ExecuteDeleteContractRateCommand());
            EditContractRateCommand = new SimpleCommand<object, object>(x => CanExecuteEditContractRateCommand, x => ExecuteEditContractRateCommand());
            AddContractRateCommand = new SimpleCommand<object, object>(x => CanExecuteAddContractRateCommand, x => ExecuteAddContractRateCommand());
            _customerID = customerID;
        }

        #region Add Contract Rate Command

        private bool CanExecuteAddContractRateCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddContractRateCommand { get; private set; }

        /// <summary>
        /// Always available; the rate is created for the stored customer before the dialog opens.
        /// </summary>
        private void ExecuteAddContractRateCommand()
        {
            try
            {
                var vm = new AddEditCustomerContractRateViewModel();
                vm.CurrentViewMode = ViewMode.Add;
                vm.CurrentContractRate = CurrentClientHelper.ClientCustomers.CreateCustomerContractRate(_customerID);
                vm.DisplayName = "Add Contract Rate";
                bool? showDialog = InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                // Only a true dialog result clears the list; null or false leaves it as it is. The
                // setter raises a change event, and the next read of the getter fetches the rates
                // again for _customerID.
                if (showDialog != null && (bool)showDialog)
                    ContractRates = null;
                
            }
            catch (Exception ex)
            {
                // The same error path appears in every command. The exception type is checked
                // against GlobalException, the message is shown to the user, and the error is
                // logged under PrimaryFunction.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }

        #endregion Add Contract Rate Command

        #region Edit Contract Rate Command

        /// <summary>
        /// Edit needs a selected row, because it reads that row's CustomerContractRateID.
        /// </summary>
        private bool CanExecuteEditContractRateCommand
        {
            get { return SelectedContractRate != null; }
        }

        public SimpleCommand<object, object> EditContractRateCommand { get; private set; }

        private void ExecuteEditContractRateCommand()
        {
            try
            {
                var vm = new AddEditCustomerContractRateViewModel();
                vm.CurrentViewMode = ViewMode.View;
                // The rate is fetched again from the client by its ID rather than taken from the
                // selected list item.
                vm.CurrentContractRate = CurrentClientHelper.ClientCustomers.GetCustomerContractRateByContractRateID(SelectedContractRate.CustomerContractRateID);
                vm.DisplayName = "Edit Contract Rate";
                bool? showDialog = InfViewModelBase._uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
                if (showDialog != null && (bool)showDialog)
                    ContractRates = null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }
        #endregion Edit Contract Rate Command

        #region Delete Contract Rate Command

        /// <summary>
        /// Delete needs a selected row for the same reason as edit.
        /// </summary>
        private bool CanExecuteDeleteContractRateCommand
        {
            get { return SelectedContractRate != null; }
        }

        public SimpleCommand<object, object> DeleteContractRateCommand { get; private set; }

        private void ExecuteDeleteContractRateCommand()
        {
            try
            {
                // Nothing is deleted unless the user answers Yes; any other answer leaves the list
                // unchanged.
                if (InfViewModelBase._messageBoxService.ShowYesNo("Are you sure you want to deleted the Customer Contract Rate?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // The delete call comes first, and the list is cleared only if it returns
                    // without throwing. A failed delete keeps the current list and goes to the
                    // catch block.
                    CurrentClientHelper.ClientCustomers.DeleteCustomerContractRate(SelectedContractRate.CustomerContractRateID);
                    ContractRates = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }

        #endregion Delete Contract Rate Command

        #region Double Click Event

        /// <summary>
        /// This is always executable, so the real checks are made inside ExecuteDoubleClickCommand.
        /// </summary>
        private bool CanExecuteDoubleClickCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // Double-click opens the editor only when this view is in View mode and a row is
                // selected; otherwise it does nothing.
                if (this.CurrentViewMode == ViewMode.View && SelectedContractRate != null)
                    EditContractRateCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }

        #endregion
    }
}
