/*
 * Backs a popup that lists saved product transactions of the Order type, either for one location
 * or across locations, and offers Add, Edit, Delete and Cancel. Each constructor builds the four
 * commands and then loads the list through RefreshTransactions, which also fills in any missing
 * from and to location objects. Add, Edit and Cancel only record the choice in ButtonSelection and
 * close the popup: Add and Edit pass true, and Cancel passes false. Delete is carried out here
 * instead: after the user confirms and a lock on the transaction is obtained, the record is
 * fetched again, flagged, saved and the list reloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;


namespace Infusion.ViewModels
{
    public class ManageBaseProductsTransactionsViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Lists transactions for one location, showing active ones and hiding deleted ones. The
        /// location must not be null, because its ProductLocationID is read straight away.
        /// </summary>
        public ManageBaseProductsTransactionsViewModel(DOProductLocation location)
        {
            CreateCommands();
            CurrentLocation = location;
            RefreshTransactions(true, false, CurrentLocation.ProductLocationID);
        }

        /// <summary>
        /// Leaves CurrentLocation null and passes 0 as the location ID. The caller chooses whether
        /// active and deleted transactions are listed.
        /// </summary>
        public ManageBaseProductsTransactionsViewModel(bool showActive, bool showDeleted)
        {
            CreateCommands();
            CurrentLocation = null;
            RefreshTransactions(showActive, showDeleted, 0);
        }


        #endregion


        #region Commands
        private void CreateCommands()
        {
            // Each command asks its private CanExecute property on every query. As a result, Edit
            // and Delete are enabled only while SelectedTransaction is set.
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        #region AddCommand

        /// <summary>
        /// Gets if the AddCommand can be executed
        /// </summary>
        private Boolean CanExecuteAddCommand
        {
            get { return true; }
        }
        /// <summary>
        /// Gets the ICommand representing the Add button
        /// </summary>
        public SimpleCommand<object, object> AddCommand { get; private set; }


        /// <summary>
        /// ButtonSelection records which button closed the popup. Add has no precondition.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                ButtonSelection = TransactionOption.Add;
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception e)
            {
                // Any exception is first checked against GlobalException, then its message is
                // shown and it is logged as a UI exception. Every command follows this pattern.
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UIException);
            }
        }
        #endregion

        #region EditCommand

        /// <summary>
        /// Gets if the EditCommand can be executed
        /// </summary>
        private Boolean CanExecuteEditCommand
        {
            get { return SelectedTransaction != null; }
        }
        /// <summary>
        /// Gets the ICommand representing the Edit button
        /// </summary>
        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Works like Add apart from the option recorded. The chosen row is left in
        /// SelectedTransaction.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                ButtonSelection = TransactionOption.Edit;
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UIException);
            }
        }
        #endregion

        #region DeleteCommand

        /// <summary>
        /// Gets if the DeleteCommand can be executed
        /// </summary>
        private Boolean CanExecuteDeleteCommand
        {
            get { return SelectedTransaction != null; }
        }
        /// <summary>
        /// Gets the ICommand representing the Delete button
        /// </summary>
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                // Checked again here because Execute can be called without consulting CanExecute.
                if (SelectedTransaction != null)
                {
                    // The prompt includes the transaction ID, so a transaction with ID 42 gives
                    // "Really delete transaction 42?".
                    CustomDialogResults res = _messageBoxService.ShowOkCancel(string.Format("Really delete transaction {0}?", SelectedTransaction.ProductTransactionID), CustomDialogIcons.Question);
                    // Both conditions must hold: the user presses OK, and the lock keyed by the
                    // type name and transaction ID is obtained. If either fails, nothing is saved
                    // or refreshed and no message is shown.
                    if ((res == CustomDialogResults.OK) &&
                        (CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof (DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID, false)))
                    {
                        try
                        {
                            // The record is fetched again by ID, so the flag is set and saved on
                            // the copy the service returns rather than the one bound to the list.
                            // The selection then points at that fetched copy.
                            SelectedTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(SelectedTransaction.ProductTransactionID);
                            // Deletion only sets IsDeleted and saves the record, so it stays
                            // stored and can be listed again when deleted transactions are
                            // requested.
                            SelectedTransaction.IsDeleted = true;
                            CurrentClientHelper.ClientProducts.SaveProductTransaction(SelectedTransaction);
                        }
                        finally
                        {
                            // Placed in finally so the lock is released even if the fetch or the
                            // save throws. In that case the exception reaches the outer catch and
                            // the list is not refreshed.
                            CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof (DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID);
                        }
                        // Cleared before the refresh, because the old object will not be in the
                        // new collection. Clearing it also disables Edit and Delete.
                        SelectedTransaction = null;
                        // After a delete, the refresh always requests active, non-deleted
                        // transactions, whatever flags the second constructor received.
                        if (CurrentLocation == null)
                        {
                            RefreshTransactions(true, false, 0);
                        }
                        else
                        {
                            RefreshTransactions(true, false, CurrentLocation.ProductLocationID);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UIException);
            }
        }
        #endregion

        #region CancelCommand

        /// <summary>
        /// Gets if the CancelCommand can be executed
        /// </summary>
        private Boolean CanExecuteCancelCommand
        {
            get { return true; }
        }
        /// <summary>
        /// Gets the ICommand representing the Cancel button
        /// </summary>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {                
                // Resets the choice to None so that a cancelled popup never reports Add or Edit.
                ButtonSelection = TransactionOption.None;
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.UIException);
            }
        }
        #endregion

        #endregion

        #region Properties

        private DOProductLocation _currentLocation;
        /// <summary>
        /// The event args are built once and shared by all instances. Each setter below returns
        /// early when the new value equals the current one, so repeated assignments raise no event.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentLocationEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>(x => x.CurrentLocation);
        /// <summary>
        /// Gets or sets the CurrentLocation property.
        /// </summary>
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

        /// <summary>
        /// Each refresh replaces this collection instead of clearing it, so bindings see a single
        /// Transactions change notification.
        /// </summary>
        private ObservableCollection<DOProductTransaction> _transactions;
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>(x => x.Transactions);
        /// <summary>
        /// Gets or sets the Transactions property.
        /// </summary>
        public ObservableCollection<DOProductTransaction> Transactions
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

        private DOProductTransaction _selectedTransaction;
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>(x => x.SelectedTransaction);
        /// <summary>
        /// Gets or sets the SelectedTransaction property.  This observable property 
        /// indicates SelectedTransaction.
        /// </summary>
        public DOProductTransaction SelectedTransaction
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

        /// <summary>
        /// Delete has no value here because deletion completes inside this view model without
        /// closing the popup.
        /// </summary>
        public enum TransactionOption
        {
            None,
            Add,
            Edit
            // Delete Is handled in ExecuteDeleteCommand()
        }

        /// <summary>
        /// Starts at None, so the value reads None until Add, Edit or Cancel runs.
        /// </summary>
        private TransactionOption _buttonSelection = TransactionOption.None;
        public static readonly PropertyChangedEventArgs _buttonSelectionEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>(x => x.ButtonSelection);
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
        /// Loads saved transactions for the given active and deleted flags and location ID, keeps
        /// only the Order type, then resolves any missing location objects.
        /// </summary>
        private void RefreshTransactions(bool isActive, bool isDeleted, int locationID)
        {
            // The Order filter is applied to the service's result here, after the call returns.
            Transactions = new ObservableCollection<DOProductTransaction>(CurrentClientHelper.ClientProducts.GetProductSavedTransactions(isActive, isDeleted, locationID, false).Where(x => x.TransactionType == ProductTransactionType.Order));
            foreach (DOProductTransaction trans in Transactions)
            {
                // A location is looked up only when its object is missing, costing one service
                // call per missing side per transaction. If the lookup returns null, the ?. leaves
                // the address object null as well.
                if (trans.LocationFromObject == null)
                {
                    trans.LocationFromObject = CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(trans.LocationFromID);
                    trans.LocationFromAddressObject = trans.LocationFromObject?.AddressDetail;
                }
                if (trans.LocationToObject == null)
                {
                    trans.LocationToObject = CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(trans.LocationToID);
                    trans.LocationToAddressObject = trans.LocationToObject?.AddressDetail;
                }
            }
        }
        #endregion
    }
}
