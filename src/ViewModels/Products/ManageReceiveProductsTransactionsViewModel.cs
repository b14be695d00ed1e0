/*
 * Lists saved receive-inventory transactions that have not been posted, for one location or for
 * all locations, and lets the user add, edit, delete or cancel. Both constructors build the
 * commands first and then fill Transactions through RefreshTransactions, which also attaches each
 * transaction's destination location and address. Add, Edit and Cancel only record the choice in
 * ButtonSelection and close the active popup: true for Add and Edit, false for Cancel. Delete is
 * handled here in full: it confirms, takes a lock, flags the transaction as deleted, saves it and
 * reloads the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using System.Collections.ObjectModel;

namespace Infusion.ViewModels
{
    /// <summary>
    /// A null CurrentLocation means the view covers every location, which is why loads then pass
    /// location ID 0.
    /// </summary>
    public class ManageReceiveProductsTransactionsViewModel : InfEditableValidatingViewModelBase
    {
        #region ctor

        /// <summary>
        /// The location must not be null, because its ProductLocationID is read at once; this view
        /// always starts with active, non-deleted transactions.
        /// </summary>
        public ManageReceiveProductsTransactionsViewModel(DOProductLocation location)
        {
            CreateCommands();

            CurrentLocation = location;

            RefreshTransactions(true, false, CurrentLocation.ProductLocationID);
        }

        /// <summary>
        /// All-locations form: CurrentLocation stays null and ID 0 is passed, with the active and
        /// deleted flags taken from the caller. These flags apply only to this first load; a reload
        /// after a delete always asks for active, non-deleted transactions.
        /// </summary>
        public ManageReceiveProductsTransactionsViewModel(bool showActive, bool showDeleted)
        {
            CreateCommands();

            CurrentLocation = null;

            RefreshTransactions(showActive, showDeleted, 0);
        }

        /// <summary>
        /// Each command pairs a can-execute property with its handler, and the lambdas re-read that
        /// property each time the command is asked, so Edit and Delete follow SelectedTransaction
        /// as it changes.
        /// </summary>
        private void CreateCommands()
        {
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        #endregion ctor

        #region Add Command

        /// <summary>
        /// Adding needs no selection, so this is always true.
        /// </summary>
        private bool CanExecuteAddCommand
        {
            get
            {
                bool valid = true;

                return valid;
            }
        }

        public SimpleCommand<object,object> AddCommand { get; private set; }

        /// <summary>
        /// ButtonSelection is set before the popup is closed, so the choice is already recorded
        /// when the close takes effect.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                ButtonSelection = TransactionOption.Add;

                // Add and Edit pass true, Cancel passes false, so the close can tell a chosen
                // action from a cancel.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // After the exception type check, the message is shown to the user and the
                // exception is logged under the user-interface category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion Add Command

        #region Edit Command

        /// <summary>
        /// Edit acts on the selected row, so it stays disabled until one is selected.
        /// </summary>
        private bool CanExecuteEditCommand
        {
            get
            {
                bool valid = (SelectedTransaction != null);

                return valid;
            }
        }

        public SimpleCommand<object, object> EditCommand { get; private set; }

        /// <summary>
        /// Unlike Delete, Edit does no loading or locking here; it records the choice, closes with
        /// true and leaves SelectedTransaction as it is.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                ButtonSelection = TransactionOption.Edit;

                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion Edit Command

        #region Delete Command

        private bool CanExecuteDeleteCommand
        {
            get
            {
                bool valid = (SelectedTransaction != null);

                return valid;
            }
        }

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        /// <summary>
        /// Every step of a delete runs inside this method; a failure at any step lands in the catch
        /// below.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // check a transaction is selected
                if (SelectedTransaction != null)
                {
                    // get confirmation    
                    CustomDialogResults result = _messageBoxService.ShowOkCancel(string.Format("Really delete transaction {0}?", SelectedTransaction.ProductTransactionID), CustomDialogIcons.Warning);

                    // Only OK goes on; on Cancel, or when the lock below is refused, the command
                    // ends with nothing changed and no message.
                    if (result == CustomDialogResults.OK)
                    {
                        // get lock
                        if (CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID, false))
                        {
                            try
                            {
                                // The transaction is reloaded by ID while the lock is held, so the
                                // save starts from the stored copy, not the row shown in the list.
                                SelectedTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(SelectedTransaction.ProductTransactionID);

                                // Deletion is a flag: the record is saved back with IsDeleted set,
                                // not removed.
                                SelectedTransaction.IsDeleted = true;

                                CurrentClientHelper.ClientProducts.SaveProductTransaction(SelectedTransaction);
                            }
                            finally
                            {
                                // In finally so a failed load or save does not leave the lock
                                // held; the ID is read from the reloaded object.
                                CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID);
                            }

                            // Clearing the selection also disables Edit and Delete until a new row
                            // is picked.
                            SelectedTransaction = null;

                            // Same location rule as the constructors: a null location reloads with
                            // ID 0, otherwise with the current location's ID.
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
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion Delete Command

        #region Cancel Command

        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Resets ButtonSelection to None so an earlier Add or Edit choice does not remain, then
        /// closes with false.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                ButtonSelection = TransactionOption.None;

                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion Cancel Command

        #region INotifyPropertyChanged Implementation

        private DOProductLocation _currentLocation;
        /// <summary>
        /// The event args for each property are built once per class from the property expression
        /// and reused on every notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentLocationEventArgs = InfObservableHelper.CreateArgs<ManageReceiveProductsTransactionsViewModel>(x => x.CurrentLocation);

        public DOProductLocation CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
            set
            {
                // Reference comparison: assigning the same object again raises no notification.
                if (_currentLocation == value)
                    return;

                _currentLocation = value;
                NotifyPropertyChanged(_currentLocationEventArgs);
            }
        }

        private ObservableCollection<DOProductTransaction> _transactions;
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<ManageReceiveProductsTransactionsViewModel>(x => x.Transactions);

        /// <summary>
        /// Each refresh replaces the whole collection instead of editing it, so bindings learn of
        /// the new list through this setter.
        /// </summary>
        public ObservableCollection<DOProductTransaction> Transactions
        {
            get
            {
                return _transactions;
            }
            set
            {
                if (_transactions == value)
                    return;

                _transactions = value;
                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        private DOProductTransaction _selectedTransaction;
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<ManageReceiveProductsTransactionsViewModel>(x => x.SelectedTransaction);

        /// <summary>
        /// Holds the row the user picked; Delete also overwrites it with the reloaded copy and then
        /// sets it to null.
        /// </summary>
        public DOProductTransaction SelectedTransaction
        {
            get
            {
                return _selectedTransaction;
            }
            set
            {
                if (_selectedTransaction == value)
                    return;

                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        private TransactionOption _buttonSelection;
        public static readonly PropertyChangedEventArgs _buttonSelectionEventArgs = InfObservableHelper.CreateArgs<ManageReceiveProductsTransactionsViewModel>(x => x.ButtonSelection);

        /// <summary>
        /// Keeps the last choice made; None, the enum's first member, is both the default and the
        /// value after Cancel.
        /// </summary>
        public TransactionOption ButtonSelection
        {
            get
            {
                return _buttonSelection;
            }
            set
            {
                if (_buttonSelection == value)
                    return;

                _buttonSelection = value;
                NotifyPropertyChanged(_buttonSelectionEventArgs);
            }
        }
        #endregion INotifyPropertyChanged Implementation

        /// <summary>
        /// Loads saved transactions for the given flags and location (0 for all), passing false as
        /// the last argument, and keeps only ReceiveInventory ones.
        /// </summary>
        private void RefreshTransactions(bool isActive, bool isDeleted, int locationID)
        {
            List<DOProductTransaction> transactions = CurrentClientHelper.ClientProducts.GetProductSavedTransactions(isActive, isDeleted, locationID, false).Where(x => x.TransactionType == ProductTransactionType.ReceiveInventory).ToList();

            // Only show unposted transactions that have not been posted
            transactions = transactions.Where(x => x.PostedDate == GlobalConstants.MinimumDate).ToList();

            // A transaction counts as unposted while its PostedDate still equals
            // GlobalConstants.MinimumDate; one with any other date is dropped before the
            // collection is built.
            Transactions = new ObservableCollection<DOProductTransaction>(transactions);

            // Destination locations are looked up one at a time, only for rows whose
            // LocationToObject is not set yet, so n such rows cost n lookups.
            foreach (DOProductTransaction transaction in Transactions)
            {
                if (transaction.LocationToObject == null)
                {
                    transaction.LocationToObject = CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(transaction.LocationToID);
                    // If the lookup returns null, the null-conditional leaves the address null too
                    // instead of throwing.
                    transaction.LocationToAddressObject = transaction.LocationToObject?.AddressDetail;
                }
            }
        }

        public enum TransactionOption
        {
            None,
            Add,
            Edit
        };
    }
}
