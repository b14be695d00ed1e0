/*
 * Holds a customer chosen from a search result. Setting SelectedCustomerResult converts the result
 * into a new DOCustomer stored in SelectedCustomer, and both properties raise change
 * notifications. The OK command only closes the active popup and reports any failure; it neither
 * reads nor changes the selection. CustomerCode is a separate string property with its own
 * notification.
 */
using System;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    public class SelectCustomerViewModel : InfValidatingViewModelBase
    {
        #region Constructor

        public SelectCustomerViewModel()
        {
            DisplayName = "Select Customer";
            //We must define the OK Command
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x =>
                                                                                        {
                                                                                            ExecuteOKCommand();
                                                                                        });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Always true, so the OK command is never disabled.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Function used as the Do method for the OkCommand.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // Closing the popup with true is the whole effect of OK. The selection stays in
                // the properties after the popup closes.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // A failure while closing goes to the type check, then its message is shown to the
                // user and it is logged to the client audit under the Client category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Each args object is built once per type and reused for every notification of that
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedCustomerEventArgs = InfObservableHelper.CreateArgs<SelectCustomerViewModel>(x => x.SelectedCustomer);
        private DOCustomer _selectedCustomer;
        public DOCustomer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                // Setting SelectedCustomer directly leaves SelectedCustomerResult unchanged,
                // because the link only runs from result to customer.
                if (_selectedCustomer != value)
                {
                    _selectedCustomer = value;
                    NotifyPropertyChanged(_selectedCustomerEventArgs);
                }
            }
        }

        public static readonly PropertyChangedEventArgs _selectedCustomerResultEventArgs = InfObservableHelper.CreateArgs<SelectCustomerViewModel>(x => x.SelectedCustomerResult);
        private DOCustomerResult _selectedCustomerResult;
        public DOCustomerResult SelectedCustomerResult
        {
            get { return _selectedCustomerResult; }
            set
            {
                if (_selectedCustomerResult != value)
                {
                    _selectedCustomerResult = value;
                    // SelectedCustomer is updated first, so its change notification fires before
                    // the result's own. A null result clears SelectedCustomer instead of
                    // converting.
                    SelectedCustomer = value != null ? ConvertToDOCustomer(value) : null;
                    NotifyPropertyChanged(_selectedCustomerResultEventArgs);
                }
            }
        }

        /// <summary>
        /// Copies ten fields by hand into a fresh DOCustomer; any other members keep what the
        /// parameterless constructor gives them. Its only caller is the setter above, which passes
        /// a non-null result. A field added to the result type reaches SelectedCustomer only if it
        /// is copied here.
        /// </summary>
        private DOCustomer ConvertToDOCustomer(DOCustomerResult custResult)
        {
            DOCustomer DOCustomer = new DOCustomer();
            DOCustomer.CustomerID = custResult.CustomerID;
            DOCustomer.CustomerIDNatural = custResult.CustomerIDNatural;
            DOCustomer.CustomerCode = custResult.CustomerCode;
            DOCustomer.CustomerAccountType = custResult.CustomerAccountType;
            DOCustomer.ContactDetailID = custResult.ContactDetailID;
            DOCustomer.ContactDetail = custResult.ContactDetail;
            DOCustomer.CreatedBy = custResult.CreatedBy;
            DOCustomer.CreatedByName = custResult.CreatedByName;
            DOCustomer.CreatedDate = custResult.CreatedDate;
            DOCustomer.Version = custResult.Version;

            return DOCustomer;
        }

        /// <summary>
        /// Action command to OK pop up where parameters are registered.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        public static readonly PropertyChangedEventArgs _customerCodeEventArgs = InfObservableHelper.CreateArgs<SelectCustomerViewModel>(x => x.CustomerCode);
        private string _customerCode;
        
        /// <summary>
        /// Independent of the selected customer: neither setter here reads or writes the other.
        /// </summary>
        public string CustomerCode
        {
            get { return _customerCode; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // notification.
                if(_customerCode != value)
                {
                    _customerCode = value;
                    NotifyPropertyChanged(_customerCodeEventArgs);
                }
            }
        }
        #endregion
    }
}
