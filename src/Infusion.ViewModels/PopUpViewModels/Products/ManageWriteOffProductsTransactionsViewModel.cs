/*
 * Drives a pop-up that shows saved write-off product transactions for one location, or for
 * location ID 0, with Add, Edit, Delete and Cancel actions. Add, Edit and Cancel close the pop-up
 * with true or false and leave their choice in ButtonSelection. Delete marks the selected
 * transaction as deleted under an audit lock and reloads the list. Each constructor creates the
 * commands before loading data through RefreshTransactions, which keeps only write-off rows and
 * fills in missing from-location details. All four command bodies share one catch path that
 * reports the error to the user and logs it as a business-rule error.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Cinch;

using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class ManageWriteOffProductsTransactionsViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// Null after the flags constructor. Otherwise it is the location whose ID is used for the
        /// first load and for reloads after Delete.
        /// </summary>
        private DOProductLocation _currentLocation;
        /// <summary>
        /// Created once for the class from the property expression and passed to
        /// NotifyPropertyChanged whenever CurrentLocation changes.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentLocationEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>((x) => x.CurrentLocation);

        private ObservableCollection<DOProductTransaction> _transactions;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _transactionsEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>((x) => x.Transactions);

        private DOProductTransaction _selectedTransaction;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>((x) => x.SelectedTransaction);

        /// <summary>
        /// Result left by the commands: None from Cancel, Add and Edit from their own commands.
        /// Delete does not touch it.
        /// </summary>
        public enum TransactionOption
        {
            None,
            Add,
            Edit
        }

        /// <summary>
        /// Holds None, the enum default, until a command sets it.
        /// </summary>
        private TransactionOption _buttonSelection;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _buttonSelectionEventArgs = InfObservableHelper.CreateArgs<ManageWriteOffProductsTransactionsViewModel>((x) => (object)x.ButtonSelection);


        /// <summary>
        /// location must not be null, since its ProductLocationID is read immediately. The first
        /// load asks for active, non-deleted rows.
        /// </summary>
        public ManageWriteOffProductsTransactionsViewModel(DOProductLocation location)
        {
            CreateCommands();
            CurrentLocation = location;
            // Needs CurrentLocation assigned first, because the ID is read back through that
            // property.
            RefreshTransactions(true, false, CurrentLocation.ProductLocationID);
        }

        /// <summary>
        /// Passes location ID 0 and lets the caller's flags choose active and deleted rows.
        /// </summary>
        public ManageWriteOffProductsTransactionsViewModel(bool showActive, bool showDeleted)
        {
            CreateCommands();
            CurrentLocation = null;
            RefreshTransactions(showActive, showDeleted, 0);
        }

        #region "Commands"
        /// <summary>
        /// Each command's parameter x is ignored. Enablement comes from the matching CanExecute
        /// property.
        /// </summary>
        private void CreateCommands()
        {
            AddCommand = new SimpleCommand<object, object>(
                x => CanExecuteAddCommand,
                x => ExecuteAddCommand());

            EditCommand = new SimpleCommand<object, object>(
                x => CanExecuteEditCommand,
                x => ExecuteEditCommand());

            DeleteCommand = new SimpleCommand<object, object>(
                x => CanExecuteDeleteCommand,
                x => ExecuteDeleteCommand());

            CancelCommand = new SimpleCommand<object, object>(
                x => CanExecuteCancelCommand,
                x => ExecuteCancelCommand());
        }

        #region Add

        private bool CanExecuteAddCommand { get { return true; } }
        public SimpleCommand<object, object> AddCommand { get; private set; }

        private void ExecuteAddCommand()
        {
            try
            {
                // Assigned before closing, so the choice is set by the time the pop-up closes with
                // true.
                ButtonSelection = TransactionOption.Add;
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BusinessRuleError);
            }
        }

        #endregion

        #region Edit

        /// <summary>
        /// Edit and Delete are enabled only while a row is selected.
        /// </summary>
        private bool CanExecuteEditCommand { get { return SelectedTransaction != null; } }
        public SimpleCommand<object, object> EditCommand { get; private set; }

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
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BusinessRuleError);
            }
        }

        #endregion

        #region Delete

        private bool CanExecuteDeleteCommand { get { return SelectedTransaction != null; } }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                // Repeated guard: with nothing selected, the method returns without prompting.
                if (SelectedTransaction != null)
                {
                    // With selected ID 42 the prompt reads "Really delete transaction 42?". Only
                    // OK goes on to the lock.
                    CustomDialogResults result = _messageBoxService.ShowOkCancel(string.Format("Really delete transaction {0}?", SelectedTransaction.ProductTransactionID), CustomDialogIcons.Question);
                    if (result == CustomDialogResults.OK)
                    {
                        // When the lock is refused, the method ends quietly, with no save, no
                        // deselection and no reload.
                        if (CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID, false))
                        {
                            try
                            {
                                // Loads the transaction by ID while the lock is held, so IsDeleted
                                // is set and saved on that loaded object, not on the row from the
                                // list.
                                SelectedTransaction = CurrentClientHelper.ClientProducts.GetProductTransactionByID(SelectedTransaction.ProductTransactionID);
                                SelectedTransaction.IsDeleted = true;
                                CurrentClientHelper.ClientProducts.SaveProductTransaction(SelectedTransaction);
                            }
                            finally
                            {
                                // In a finally block, so the lock is released even when the load
                                // or the save throws, before the outer catch runs. It uses the
                                // reloaded object's ID.
                                CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductTransaction).ToString(), SelectedTransaction.ProductTransactionID);
                            }

                            // Clearing the selection disables Edit and Delete until a row from the
                            // reloaded list is picked.
                            SelectedTransaction = null;

                            // The reload requests active, non-deleted rows, with location 0 when
                            // there is no current location, regardless of the flags given to the
                            // second constructor.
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
                // Exceptions from the prompt, lock, load or save all land here. They are checked
                // against GlobalException, shown in an error box and logged as a business-rule
                // error.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BusinessRuleError);
            }
        }

        #endregion

        #region Cancel

        private bool CanExecuteCancelCommand { get { return true; } }
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        private void ExecuteCancelCommand()
        {
            try
            {
                // Cancel sets the choice back to None and closes the pop-up with false.
                ButtonSelection = TransactionOption.None;
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BusinessRuleError);
            }
        }

        #endregion
        #endregion
        #region "Properties"
        public DOProductLocation CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                // No notification is raised when the assigned value equals the stored one.
                if (_currentLocation == value)
                    return;
                _currentLocation = value;
                NotifyPropertyChanged(_currentLocationEventArgs);
            }
        }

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
        #region "Methods"
        /// <summary>
        /// Builds a new collection and assigns it through the Transactions setter, so bindings see
        /// one property change.
        /// </summary>
        private void RefreshTransactions(bool isActive, bool isDeleted, int locationID)
        {
            // Keeps only rows whose TransactionType is WriteOff. For example, 6 returned
            // transactions with 2 write-offs leave 2 rows.
            Transactions = new ObservableCollection<DOProductTransaction>(CurrentClientHelper.ClientProducts.GetProductSavedTransactions(isActive, isDeleted, locationID, true).Where(x => x.TransactionType == ProductTransactionType.WriteOff));
            foreach (DOProductTransaction trans in Transactions)
            {
                // Rows that already carry a from-location are left alone. Each remaining row costs
                // one location lookup.
                if (trans.LocationFromObject == null)
                {
                    trans.LocationFromObject = CurrentClientHelper.ClientProducts.GetProductLocationByProductLocationID(trans.LocationFromID);
                    // When the lookup returns no location, the address stays null instead of
                    // throwing.
                    trans.LocationFromAddressObject = trans.LocationFromObject?.AddressDetail;
                }
            }
        }
        #endregion
    }

}
