/*
 * Backs a customer direct-debit popup: it holds the customer being edited and two lookup lists of
 * display types, and offers OK and Cancel commands. Both lists load on their first read from the
 * client lookup service, each with its own LookupInternal key, and stay until a setter replaces
 * them. OK and Cancel both close the active popup through the inherited command, passing true or
 * false, and save nothing themselves. If closing throws, the error is checked, shown in a message
 * box and written to the client audit log, and the command still returns normally.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Infusion.BFProxy;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.BFClient;
using Cinch;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class CustomerDirectDebitViewModel : InfViewModelBase
    {
        #region Data

        // Current customer
        private DOCustomer _currentCustomer;

        /// <summary>
        /// Built once from the property expression and reused for every CurrentCustomer
        /// notification, so the property name is not rebuilt on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<CustomerDirectDebitViewModel>(x => x.CurrentCustomer);


        /// <summary>
        /// Null until CustomerDisplayTypes is first read or set; the getter fills it on demand.
        /// </summary>
        private ObservableCollection<DOLookupInternal> _customerDisplayTypes;

        public static readonly PropertyChangedEventArgs _customerDisplayTypesEventArgs = InfObservableHelper.CreateArgs<CustomerDirectDebitViewModel>(x => x.CustomerDisplayTypes);

        /// <summary>
        /// Same lazy rule as _customerDisplayTypes, but filled from a different lookup key.
        /// </summary>
        private ObservableCollection<DOLookupInternal> _ourDisplayTypes;

        public static readonly PropertyChangedEventArgs _ourDisplayTypesEventArgs = InfObservableHelper.CreateArgs<CustomerDirectDebitViewModel>(x => x.OurDisplayTypes);

        #endregion

        #region 1. CEG

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerDirectDebitViewModel"/> class.
        /// </summary>
        public CustomerDirectDebitViewModel()
        {

            // Construct OK command
            OKCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteOKCommand, x => ExecuteOKCommand());

            // Cancel is the same as OK except that it passes false to the close command, so the
            // two outcomes differ only by that flag.
            CancelCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
        }

        #endregion

        #region 3. Commands
        /// <summary>
        /// A constant true, so OK stays enabled whatever state the customer or the lists are in.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {

                return true;
            }
        }

        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        /// <summary>
        /// Reads and saves no property; the only action is closing the popup with true as the
        /// result flag.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                //check if popup is opened then close it
                CloseActivePopUpCommand.Execute(true);

            }
            catch (Exception ex)
            {
                // Runs before anything is displayed and compares ex against GlobalException;
                // whatever it does happens before the message box and the audit log.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // The exception is not rethrown, so after the message and the audit entry the
                // popup stays open and the command returns normally.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AuditComponentUI);
            }
        }

        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> CancelCommand { get; private set; }

        /// <summary>
        /// Uses the same close command as OK but passes false, so a close that throws is reported
        /// in the same way.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Cancel pop up
                CloseActivePopUpCommand.Execute(false);

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AuditComponentUI);
            }
        }
        #endregion

        #region 2. Properties

        /// <summary>
        /// The == check in the setter skips the notification when the same customer is assigned
        /// again.
        /// </summary>
        public DOCustomer CurrentCustomer
        {
            get
            {
                return _currentCustomer;
            }
            set
            {
                // If value is already assigned then return
                if (_currentCustomer == value)
                    return;

                // Assign value
                _currentCustomer = value;

                // Notify interest parties
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }

        public ObservableCollection<DOLookupInternal> CustomerDisplayTypes
        {
            get
            {
                // On the first read this makes one lookup call, and later reads return the same
                // collection; if the setter assigns null, the next read loads the list again.
                if (_customerDisplayTypes == null)
                {
                    // The ObservableCollection constructor copies the items it is given, so adding
                    // to or removing from this collection changes only the view model's copy.
                    _customerDisplayTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.BuilderCustomerDisplayType));
                }
                return _customerDisplayTypes;
            }
            // Assigning null here still raises the notification, so a binding that reads the
            // property again gets a freshly loaded list from the getter.
            set
            {
                // If same value - exit
                if (_customerDisplayTypes == value)
                    return;

                // Assignm value
                _customerDisplayTypes = value;

                // Notify interested parties
                NotifyPropertyChanged(_customerDisplayTypesEventArgs);
            }
        }
        /// <summary>
        /// Works like CustomerDisplayTypes but uses the BuilderOurDisplayType lookup key.
        /// </summary>
        public ObservableCollection<DOLookupInternal> OurDisplayTypes
        {
            get
            {
                if (_ourDisplayTypes == null)
                {
                    _ourDisplayTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.BuilderOurDisplayType));
                }
                return _ourDisplayTypes;
            }
            set
            {
                // If same value - exit
                if (_ourDisplayTypes == value)
                    return;

                // Assignm value
                _ourDisplayTypes = value;

                // Notify interested parties
                NotifyPropertyChanged(_ourDisplayTypesEventArgs);
            }
        }
        #endregion
    }
}
