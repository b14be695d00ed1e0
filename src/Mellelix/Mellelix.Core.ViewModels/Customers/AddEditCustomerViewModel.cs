/*
 * Drives the customer add, edit and enquiry screen. Sixteen string wrappers hold the editable
 * fields, and static rules attached in the constructor validate them. Child view models for the
 * tabs are created lazily as tabs are selected. Loading goes through the CurrentCustomer setter,
 * which snapshots the customer and copies its values into the wrappers. Saving goes the other way
 * through ConvertViewModelToDataModel, ValidateForm and the client service, then stores images and
 * documents on a background worker. Editing depends on a record lock taken when entering Edit and
 * released or re-acquired by saving, disposing and record navigation, and CurrentCustomer should
 * be set before CurrentViewMode moves to Edit or Enquiry because the title is built from it.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Text;
    using Cinch;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Customers;
    using Infusion.DataObjects.Helpers;
    using Infusion.DataObjects.Products;
    using Infusion.ViewModels.Helpers;
    using MellelixEntity = Infusion.CommonUtilities.InfusionEntity;
    using MEFedMVVM.ViewModelLocator;

    /// <summary>
    /// View Model for the add and edit customer form.
    /// </summary>
    [ExportViewModel("AddEditCustomerViewModel", true)] [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditCustomerViewModel : InfEditableValidatingViewModelBase
    {
        #region Fields
        /// <summary>
        /// Every DataWrapper property of this instance, collected once in the constructor after all
        /// the wrappers exist. Mode switching in the CurrentViewMode setter, the IsValid override
        /// and ValidateForm all iterate this list. A wrapper that was not in place when the list
        /// was built would be neither switched between read-only and editable nor validated.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// Deep copy of the customer taken each time a different instance is assigned to
        /// CurrentCustomer, before its values are spread into the wrappers. Because it is a
        /// separate copy, later edits written into CurrentCustomer by ConvertViewModelToDataModel
        /// do not reach it.
        /// </summary>
        private DOCustomer _originalCustomer;
        #endregion

        #region Rules
        /// <summary>
        /// Each rule's delegate returns true when its message should be shown, that is when the
        /// value breaks the rule. This one reports a duplicate code only when the wrapper is
        /// editable and the code is not empty. A read-only code, whether auto-built or any code in
        /// Edit mode, and a blank code are never sent to the service. The reference to
        /// _customerCodeEmptyRule is read when the delegate runs, not when this static is
        /// initialised, so its later declaration causes no problem.
        /// </summary>
        private static SimpleRule _customerCodeUniqueRule = new SimpleRule("DataValue", "Customer Code must be unique.", delegate(object domainObject)
                                                                       {
                                                                           DataWrapper<string> customerCode = (DataWrapper<string>)domainObject;
                                                                           bool customerCodeUnique = false;

                                                                           if (customerCode.IsEditable && !_customerCodeEmptyRule.ValidateRule(customerCode))
                                                                           {
                                                                               AddEditCustomerViewModel parentViewModel = customerCode.ParentViewModel as AddEditCustomerViewModel;
                                                                               // The service is asked with the entered code and the
                                                                               // current customer's ID. Its answer is inverted
                                                                               // because true here means the rule is broken.
                                                                               customerCodeUnique = !parentViewModel.CurrentClientHelper.ClientCustomers.IsCustomerCodeUnique(customerCode.DataValue, parentViewModel.CurrentCustomer.CustomerID);
                                                                           }

                                                                           return customerCodeUnique;
                                                                       });

        /// <summary>
        /// Breaks on null or empty text only, so a code made of spaces passes this rule. It is
        /// attached only when codes are not auto-built. The uniqueness rule also calls it directly
        /// so that blank codes are not checked against the service.
        /// </summary>
        private static SimpleRule _customerCodeEmptyRule = new SimpleRule("DataValue", "Customer Code cannot be empty.", delegate(object domainObject)
                                                                      {
                                                                          DataWrapper<string> customerCode = (DataWrapper<string>)domainObject;
                                                                          return string.IsNullOrEmpty(customerCode.DataValue);
                                                                      });

        /// <summary>
        /// Same scheme as the customer-code uniqueness rule, applied to the account ID. The check
        /// is skipped while the wrapper is read-only, which the CurrentViewMode setter forces when
        /// account IDs are auto-numbered. It is also skipped while the ID is empty, which the empty
        /// rule already reports.
        /// </summary>
        private static SimpleRule _customerIDNaturalUniqueRule = new SimpleRule("DataValue", "Account ID must be unique.", delegate(object domainObject)
                                                                            {
                                                                                DataWrapper<string> customerIDNatural = (DataWrapper<string>)domainObject;
                                                                                bool customerIDNaturalUnique = false;

                                                                                if (customerIDNatural.IsEditable && !_customerIDNaturalEmptyRule.ValidateRule(customerIDNatural))
                                                                                {
                                                                                    AddEditCustomerViewModel parentViewModel = customerIDNatural.ParentViewModel as AddEditCustomerViewModel;
                                                                                    customerIDNaturalUnique = !parentViewModel.CurrentClientHelper.ClientCustomers.IsCustomerIDNaturalUnique(customerIDNatural.DataValue, parentViewModel.CurrentCustomer.CustomerID);
                                                                                }

                                                                                return customerIDNaturalUnique;
                                                                            });

        /// <summary>
        /// Breaks on null or empty text. Unlike the code's empty rule it is attached
        /// unconditionally in the constructor, so it also applies when account IDs are
        /// auto-numbered.
        /// </summary>
        private static SimpleRule _customerIDNaturalEmptyRule = new SimpleRule("DataValue", "Account ID cannot be empty.", delegate(object domainObject)
                                                                           {
                                                                               DataWrapper<string> customerIDNatural = (DataWrapper<string>)domainObject;
                                                                               return string.IsNullOrEmpty(customerIDNatural.DataValue);
                                                                           });

        /// <summary>
        /// Applies only to Person accounts once a customer is loaded. It breaks when both the first
        /// and last name are blank, so entering either name satisfies it. Its result depends on the
        /// other name and on CustomerAccountType. For that reason the name handlers and the
        /// account-type setter write the wrappers' values back when those inputs change.
        /// </summary>
        private static SimpleRule _firstNameEmptyRule = new SimpleRule("DataValue", "Please enter a first name.", delegate(object domainObject)
                                                                  {
                                                                      DataWrapper<string> firstName = (DataWrapper<string>)domainObject;
                                                                      bool firstNameIsEmpty = false;
                                                                      AddEditCustomerViewModel parentViewModel = firstName.ParentViewModel as AddEditCustomerViewModel;

                                                                      if (parentViewModel.CurrentCustomer != null && parentViewModel.CustomerAccountType == CustomerAccountType.Person)
                                                                      {
                                                                          firstNameIsEmpty = string.IsNullOrWhiteSpace(parentViewModel.FirstName.DataValue) && string.IsNullOrWhiteSpace(parentViewModel.LastName.DataValue);
                                                                      }

                                                                      return firstNameIsEmpty;
                                                                  });

        /// <summary>
        /// Mirror of the first-name rule for the last-name wrapper. For a loaded Person customer it
        /// breaks when the last name is empty and the first name is blank. For a Business account,
        /// or before any customer is set, it does not break.
        /// </summary>
        private static SimpleRule _lastNameEmptyRule = new SimpleRule("DataValue", "Please enter a last name.", delegate(object domainObject)
                                                                 {
                                                                     DataWrapper<string> lastName = (DataWrapper<string>)domainObject;
                                                                     bool lastNameIsEmpty = false;
                                                                     AddEditCustomerViewModel parentViewModel = lastName.ParentViewModel as AddEditCustomerViewModel;
                                                                     if (parentViewModel.CurrentCustomer != null && parentViewModel.CustomerAccountType == CustomerAccountType.Person)
                                                                     {
                                                                         lastNameIsEmpty = string.IsNullOrEmpty(lastName.DataValue) && string.IsNullOrWhiteSpace(parentViewModel.FirstName.DataValue);
                                                                     }

                                                                     return lastNameIsEmpty;
                                                                 });

        /// <summary>
        /// Business accounts only: a loaded Business customer must have a non-empty trading name.
        /// For Person accounts the rule is inert, so switching the account type changes which of
        /// the four name rules can break.
        /// </summary>
        private static SimpleRule _tradingNameEmptyRule = new SimpleRule("DataValue", "Please enter a trading name.", delegate(object domainObject)
                                                                    {
                                                                        DataWrapper<string> tradingName = (DataWrapper<string>)domainObject;
                                                                        bool tradingNameIsEmpty = false;
                                                                        AddEditCustomerViewModel parentViewModel = tradingName.ParentViewModel as AddEditCustomerViewModel;

                                                                        if (parentViewModel.CurrentCustomer != null && parentViewModel.CustomerAccountType == CustomerAccountType.Business)
                                                                        {
                                                                            tradingNameIsEmpty = string.IsNullOrEmpty(tradingName.DataValue);
                                                                        }

                                                                        return tradingNameIsEmpty;
                                                                    });

        /// <summary>
        /// Business-only counterpart for the legal name, with the same null-customer and
        /// account-type guards. LegalName is copied onto the customer in SaveCustomerInternal
        /// rather than in ConvertViewModelToDataModel.
        /// </summary>
        private static SimpleRule _legalNameEmptyRule = new SimpleRule("DataValue", "Please enter a legal name.", delegate(object domainObject)
                                                                   {
                                                                       DataWrapper<string> legalName = (DataWrapper<string>)domainObject;
                                                                       bool legalNameIsEmpty = false;
                                                                       AddEditCustomerViewModel parentViewModel = legalName.ParentViewModel as AddEditCustomerViewModel;
                                                                       if (parentViewModel.CurrentCustomer != null && parentViewModel.CustomerAccountType == CustomerAccountType.Business)
                                                                       {
                                                                           legalNameIsEmpty = string.IsNullOrEmpty(legalName.DataValue);
                                                                       }

                                                                       return legalNameIsEmpty;
                                                                   });

        /// <summary>
        /// The remaining empty rules treat null, empty and whitespace-only text alike and do not
        /// look at the account type. Each one is attached in the constructor only when its matching
        /// application setting makes the field compulsory.
        /// </summary>
        private static SimpleRule _customerTypeEmptyRule = new SimpleRule("DataValue", "Customer Type cannot be empty.", delegate(object domainObject)
                                                                     {
                                                                         DataWrapper<string> customerType = (DataWrapper<string>)domainObject;
                                                                         return string.IsNullOrWhiteSpace(customerType.DataValue);
                                                                     });

        private static SimpleRule _customerGroupEmptyRule = new SimpleRule("DataValue", "Customer Group cannot be empty.", delegate(object domainObject)
                                                                      {
                                                                          DataWrapper<string> customerGroup = (DataWrapper<string>)domainObject;
                                                                          return string.IsNullOrWhiteSpace(customerGroup.DataValue);
                                                                      });

        private static SimpleRule _customerSalesRepEmptyRule = new SimpleRule("DataValue", "Customer Sales Rep cannot be empty.", delegate(object domainObject)
                                                                          {
                                                                              DataWrapper<string> customerSalesRep = (DataWrapper<string>)domainObject;
                                                                              return string.IsNullOrWhiteSpace(customerSalesRep.DataValue);
                                                                          });

        private static SimpleRule _customerManagerEmptyRule = new SimpleRule("DataValue", "Customer Manager cannot be empty.", delegate(object domainObject)
                                                                         {
                                                                             DataWrapper<string> customerManager = (DataWrapper<string>)domainObject;
                                                                             return string.IsNullOrWhiteSpace(customerManager.DataValue);
                                                                         });

        private static SimpleRule _customerAddress1EmptyRule = new SimpleRule("DataValue", "Customer Address 1 cannot be empty.", delegate(object domainObject)
                                                                          {
                                                                              DataWrapper<string> customerAddress1 = (DataWrapper<string>)domainObject;
                                                                              return string.IsNullOrWhiteSpace(customerAddress1.DataValue);
                                                                          });

        private static SimpleRule _customerAddress2EmptyRule = new SimpleRule("DataValue", "Customer Address 2 cannot be empty.", delegate(object domainObject)
                                                                          {
                                                                              DataWrapper<string> customerAddress2 = (DataWrapper<string>)domainObject;
                                                                              return string.IsNullOrWhiteSpace(customerAddress2.DataValue);
                                                                          });

        private static SimpleRule _streetNumberEmptyRule = new SimpleRule("DataValue", "Customer Street Number cannot be empty.", delegate(object domainObject)
                                                                          {
                                                                              DataWrapper<string> streetNumber = (DataWrapper<string>)domainObject;
                                                                              return string.IsNullOrWhiteSpace(streetNumber.DataValue);
                                                                          });

        private static SimpleRule _customerPostCodeEmptyRule = new SimpleRule("DataValue", "Customer Post Code cannot be empty.", delegate(object domainObject)
                                                                          {
                                                                              DataWrapper<string> customerPostCode = (DataWrapper<string>)domainObject;
                                                                              return string.IsNullOrWhiteSpace(customerPostCode.DataValue);
                                                                          });
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddEditCustomerViewModel class.
        /// </summary>
        public AddEditCustomerViewModel()
        {
            // Each wrapper is given this view model as parent, which the static rules read back
            // through ParentViewModel, along with the change args of its own property. All sixteen
            // must exist before the wrapper list is collected below.
            this.CustomerCode = new DataWrapper<string>(this, _customerCodeChangeArgs);
            this.CustomerIDNatural = new DataWrapper<string>(this, _customerIDNaturalChangeArgs);
            this.TradingName = new DataWrapper<string>(this, _tradingNameChangeArgs);
            this.LastName = new DataWrapper<string>(this, _lastNameChangeArgs);
            this.FirstName = new DataWrapper<string>(this, _firstNameChangeArgs);
            this.LegalName = new DataWrapper<string>(this, _legalNameChangeArgs);
            this.InternalNotes = new DataWrapper<string>(this, _internalNotesChangeArgs);
            this.PromptNotes = new DataWrapper<string>(this, _promptNotesChangeArgs);
            this.CustomerType = new DataWrapper<string>(this, _customerTypeChangeArgs);
            this.CustomerGroup = new DataWrapper<string>(this, _customerGroupChangeArgs);
            this.CustomerSalesRep = new DataWrapper<string>(this, _customerSalesRepChangeArgs);
            this.CustomerManager = new DataWrapper<string>(this, _customerManagerChangeArgs);
            this.CustomerAddress1 = new DataWrapper<string>(this, _customerAddress1ChangeArgs);
            this.CustomerAddress2 = new DataWrapper<string>(this, _customerAddress2ChangeArgs);
            this.StreetNumber = new DataWrapper<string>(this, _streetNumberChangeArgs);
            this.CustomerPostCode = new DataWrapper<string>(this, _customerPostCodeChangeArgs);
            // Collected only now, after every wrapper is assigned. Moving this line above any
            // wrapper assignment would leave that wrapper out of mode switching and validation.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<AddEditCustomerViewModel>(this);
            // Save and SetAsDefaultEnquiry receive the command parameter, while the other commands
            // ignore it. The can-execute lambdas read properties, so they are evaluated each time
            // they are queried rather than fixed here.
            this.SaveCommand = new SimpleCommand<object, object>(x => this.CanExecuteSaveCommand, this.ExecuteSaveCommand);
            this.EditViewCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditViewCommand, x => this.ExecuteEditViewCommand());
            this.CancelCommand = new SimpleCommand<object, object>(x => this.CanExecuteCancelCommand, x => this.ExecuteCancelCommand());
            this.NextEntityCommand = new SimpleCommand<object, object>(x => this.CanExecuteNextEntityCommand, x => this.ExecuteNextEntityCommand());
            this.LastEntityCommand = new SimpleCommand<object, object>(x => this.CanExecuteLastEntityCommand, x => this.ExecuteLastEntityCommand());
            this.FirstEntityCommand = new SimpleCommand<object, object>(x => this.CanExecuteFirstEntityCommand, x => this.ExecuteFirstEntityCommand());
            this.PreviousEntityCommand = new SimpleCommand<object, object>(x => this.CanExecutePreviousEntityCommand, x => this.ExecutePreviousEntityCommand());
            this.GoToNZPostWebsiteCommand = new SimpleCommand<object, object>(x => this.CanExecuteGoToNZPostWebsiteCommand, x => this.ExecuteGoToNZPostWebsiteCommand());
            this.SetAsDefaultEnquiryCommand = new SimpleCommand<object, object>(x => this.CanExecuteSetAsDefaultEnquiryCommand, this.ExecuteSetAsDefaultEnquiryCommand);

            // Rules are attached once per wrapper at construction. Application settings read here
            // therefore shape validation for this view model's whole life, and a setting changed
            // later affects only view models created afterwards. With auto-built codes the empty
            // rule is left off because BuildCustomerCode fills the code.
            if (!this.CurrentApplicationSettingContext.Customers_AutoBuildCustomerCode)
            {
                this._customerCode.AddRule(_customerCodeEmptyRule);
            }

            this._customerCode.AddRule(_customerCodeUniqueRule);
            this._customerIDNatural.AddRule(_customerIDNaturalEmptyRule);
            this._customerIDNatural.AddRule(_customerIDNaturalUniqueRule);
            this._legalName.AddRule(_legalNameEmptyRule);
            this._tradingName.AddRule(_tradingNameEmptyRule);
            this._firstName.AddRule(_firstNameEmptyRule);
            this._lastName.AddRule(_lastNameEmptyRule);
            if (this.CurrentApplicationSettingContext.Customers_IsCustomerTypeCompulsory)
            {
                this._customerType.AddRule(_customerTypeEmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerGroupCompulsory)
            {
                this._customerGroup.AddRule(_customerGroupEmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerSalesRepCompulsory)
            {
                this._customerSalesRep.AddRule(_customerSalesRepEmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerManagerCompulsory)
            {
                this._customerManager.AddRule(_customerManagerEmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerAddress1Compulsory)
            {
                this._customerAddress1.AddRule(_customerAddress1EmptyRule);
                // The street number shares the address-1 setting, so making address 1 compulsory
                // also requires a street number.
                this._streetNumber.AddRule(_streetNumberEmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerAddress2Compulsory)
            {
                this._customerAddress2.AddRule(_customerAddress2EmptyRule);
            }

            if (this.CurrentApplicationSettingContext.Customers_IsCustomerPostCodeCompulsory)
            {
                this.CustomerPostCode.AddRule(_customerPostCodeEmptyRule);
            }
        }
        #endregion

        #region Properties

        #region Commands

        /// <summary>
        /// Executable in every view mode, including Enquiry.
        /// </summary>
        private bool CanExecuteGoToNZPostWebsiteCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the GoToNZPostWebsiteCommand.
        /// </summary>
        public SimpleCommand<object, object> GoToNZPostWebsiteCommand { get; private set; }

        /// <summary>
        /// Opens a fixed address-finder web page through Process.Start, which passes a URL to the
        /// shell and the default browser. A failure, such as having no handler for the address, is
        /// shown and logged rather than thrown to the caller.
        /// </summary>
        private void ExecuteGoToNZPostWebsiteCommand()
        {
            try
            {
                Process.Start("http://www.nzpost.co.nz/tools/address-postcode-finder");
            }
            catch (Exception ex)
            {
                // Shared error pattern used by the commands in this class. CheckExceptionType is
                // called with the exception and GlobalException, then the message is shown and the
                // exception is logged under the general category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        /// <summary>
        /// Saving is disabled only in Enquiry; AddNew and Edit both allow it. MoveSelectEntity also
        /// reads this before the implicit save it performs when navigating away from an edited
        /// record.
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            get
            {
                if (this._currentViewMode == ViewMode.Enquiry)
                {
                    return false;
                }

                return true;
            }
        }

        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// A null parameter means save and close. Otherwise the parameter must be a boxed bool, and
        /// false keeps the workspace open after saving. The cast sits outside any try block here,
        /// so a parameter of another type throws to the command caller.
        /// </summary>
        private void ExecuteSaveCommand(object args)
        {
            bool closeVm = true;
            if (args != null)
            {
                closeVm = (bool)args;
            }

            SaveCustomerInternal(closeVm);
        }

        /// <summary>
        /// Returns true once the customer is saved and the resource upload has been started. It
        /// returns false when validation fails or any step throws. Steps run in a fixed order: copy
        /// wrapper values into the customer, validate, save the customer, then save the records
        /// that need its ID. A validation failure returns false without touching the lock. Once
        /// validation passes, the finally block releases the customer lock whether or not the save
        /// succeeds.
        /// </summary>
        private bool SaveCustomerInternal(bool closeVm)
        {
            bool returnValue = false;
            try
            {

                using (new WaitCursor())
                {
                    // Must run before ValidateForm so the customer object already carries the
                    // current field values when it is saved. Validation itself reads the wrappers
                    // rather than the customer.
                    this.ConvertViewModelToDataModel();
                    if (ValidateForm())
                    {
                        try
                        {
                            // Images and documents are removed from the object sent to
                            // SaveCustomer. They are saved below from the images and documents
                            // view models' collections instead.
                            this.CurrentCustomer.Thumbnails = null;
                            this.CurrentCustomer.Documents = null;
                            // ConvertViewModelToDataModel does not copy LegalName, so it is set
                            // here.
                            this.CurrentCustomer.LegalName = this.LegalName.DataValue;

                            CurrentClientHelper.ClientCustomers.SaveCustomer(this.CurrentCustomer);

                            // We have to save the default delivery address after we have saved the customer so that we have a customer ID to use.
                            if (this.DeliveryAddressesVM.DefaultDeliveryAddress != null)
                            {
                                CurrentClientHelper.ClientCommon.SaveAssociatedContact(this.DeliveryAddressesVM.DefaultDeliveryAddress, true);
                            }

                            // Reading CustomerSalesBudgetVM creates that child if its tab was
                            // never opened. The budget is given the customer's ID here because, as
                            // the comment above notes, a new customer only has an ID after
                            // SaveCustomer.
                            if (this.CustomerSalesBudgetVM != null && this.CustomerSalesBudgetVM.Budget != null)
                            {
                                this.CustomerSalesBudgetVM.Budget.CustomerID = this.CurrentCustomer.CustomerID;
                                CurrentClientHelper.ClientCustomers.SaveCustomerBudget(this.CustomerSalesBudgetVM.Budget);
                            }

                            // The ID, the client helper and ToList copies of the resource lists
                            // are captured in locals. This keeps the background work from reading
                            // view-model state that can change, or be disposed, once the workspace
                            // closes below. A null list means that tab's view model was never
                            // created, and nothing is saved for it.
                            var savedCustomerID = this._currentCustomer.CustomerID;
                            var clientHelper = this.CurrentClientHelper;
                            var thumbnails = this._imagesVm != null ? this._imagesVm.Thumbnails.ToList() : null;
                            var documents = this._documentsVM != null ? this._documentsVM.Documents.ToList() : null;
                            var backgroundWorker = new BackgroundWorker();
                            backgroundWorker.DoWork += (sender, e) =>
                                {
                                    if (thumbnails != null)
                                    {
                                        CommonFunctions.SaveResources(thumbnails, savedCustomerID, clientHelper, false);
                                    }

                                    if (documents != null)
                                    {
                                        CommonFunctions.SaveResources(documents, savedCustomerID, clientHelper, false);
                                    }
                                };
                            // Runs when the upload finishes. A failure there is only logged and
                            // shown, because SaveCustomerInternal has already returned true by
                            // then.
                            backgroundWorker.RunWorkerCompleted += (sender, e) =>
                                {
                                    if (e.Error != null)
                                    {
                                        clientHelper.ClientAudit.LogException(e.Error, EventCategory.ERR1000_General);
                                        _messageBoxService.ShowError(e.Error.Message);
                                    }
                                };

                            backgroundWorker.RunWorkerAsync();

                            returnValue = true;

                            // Only on save-and-close: the grid refresh is broadcast and the
                            // workspace is closed. MoveSelectEntity passes false so the workspace
                            // stays open for the next record.
                            if (closeVm)
                            {
                                Mediator.Instance.NotifyColleaguesAsync("Customers.RefreshCustomersGridMessage ", true);
                                this.CloseWorkSpaceCommand.Execute(this);
                            }
                        }
                        finally
                        {
                            // Releases the lock on the customer's ID even when SaveCustomer
                            // throws. The exception still reaches the outer catch, which shows it,
                            // logs it and leaves the return value false.
                            CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOCustomer).FullName, this.CurrentCustomer.CustomerID, this.CurrentUserSession.User.UserID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }

            return returnValue;
        }

        /// <summary>
        /// Editing is offered only from Enquiry, and only when CanEdit has been set to true by
        /// whoever opened this view.
        /// </summary>
        private bool CanExecuteEditViewCommand
        {
            get
            {
                bool result = false;
                if (this._currentViewMode == ViewMode.Enquiry && this.CanEdit)
                {
                    return result = true;
                }
                else
                {
                    return result;
                }
            }
        }

        public SimpleCommand<object, object> EditViewCommand { get; private set; }

        /// <summary>
        /// From Enquiry the lock is requested first, and the full customer is reloaded only if it
        /// is granted. If the lock is refused the view stays in Enquiry and nothing further happens
        /// here. The customer is assigned before the mode changes. Its setter therefore titles the
        /// view for Enquiry, and the mode setter then retitles it for Edit and makes the wrappers
        /// editable.
        /// </summary>
        private void ExecuteEditViewCommand()
        {
            try
            {
                using (new WaitCursor())
                {
                    if (this.CurrentViewMode == ViewMode.Enquiry)
                    {
                        if (this.CurrentCustomer != null && CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOCustomer).FullName, this.CurrentCustomer.CustomerID, false, true))
                        {
                            // Row is not locked grab it from the database.
                            this.CurrentCustomer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(this.CurrentCustomer.CustomerID);
                            this.CurrentViewMode = ViewMode.Edit;
                        }
                    }
                    else
                    {
                        this.CurrentViewMode = ViewMode.Enquiry;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// In AddNew with auto-numbered account IDs, cancelling rolls back the audit number and
        /// purges the customer before closing. Convert.ToInt32 needs the account ID text to be
        /// numeric. Otherwise it throws, the catch below reports the error, and the close call is
        /// never reached, so the workspace stays open.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                if (this.CurrentViewMode == ViewMode.AddNew && this.CurrentApplicationSettingContext.Customers_AutoNumberCustomerAccountID)
                {
                    // The customer account id should only be set if we are in add mode
                    // We will only rollback to the default Customer ID as we cannot guarantee that this is the only transaction in existence that Rolled back the Audit Num.
                    CurrentClientHelper.ClientAdmin.AttemptAuditNumRollback(AuditNumType.Customer, Convert.ToInt32(this.CurrentCustomer.CustomerIDNatural));

                    // Need to clean up the Relationship child records if you are closing with a parent customer selected.
                    CurrentClientHelper.ClientCustomers.PurgeCustomer(this.CurrentCustomer);
                }

                // Closes with true as the parameter, whereas the save path passes this view model.
                this.CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        /// <summary>
        /// Navigation is enabled only while the main window's current workspace is exactly a
        /// ManageCustomersViewModel and this view is not adding a new customer. A subclass fails
        /// the GetType comparison. MoveSelectEntity casts that workspace and walks its customer
        /// grid.
        /// </summary>
        private bool CanExecuteNextEntityCommand
        {
            get
            {
                if (this.MainVM != null && this.MainVM.WorkspacesCV != null && this.MainVM.WorkspacesCV.CurrentItem != null && this.MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageCustomersViewModel) && this.CurrentViewMode != ViewMode.AddNew)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public SimpleCommand<object, object> NextEntityCommand { get; private set; }

        /// <summary>
        /// The four navigation commands differ only in the direction they pass to MoveSelectEntity.
        /// Errors from the move, the implicit save or the reload are shown and logged here.
        /// </summary>
        private void ExecuteNextEntityCommand()
        {
            try
            {
                this.MoveSelectEntity(EntityNavigation.Next);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        private bool CanExecutePreviousEntityCommand
        {
            get
            {
                if (this.MainVM != null && this.MainVM.WorkspacesCV != null && this.MainVM.WorkspacesCV.CurrentItem != null && this.MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageCustomersViewModel) && this.CurrentViewMode != ViewMode.AddNew)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public SimpleCommand<object, object> PreviousEntityCommand { get; private set; }

        private void ExecutePreviousEntityCommand()
        {
            try
            {
                this.MoveSelectEntity(EntityNavigation.Previous);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        private bool CanExecuteFirstEntityCommand
        {
            get
            {
                if (this.MainVM != null && this.MainVM.WorkspacesCV != null && this.MainVM.WorkspacesCV.CurrentItem != null && this.MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageCustomersViewModel) && this.CurrentViewMode != ViewMode.AddNew)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public SimpleCommand<object, object> FirstEntityCommand { get; private set; }

        private void ExecuteFirstEntityCommand()
        {
            try
            {
                this.MoveSelectEntity(EntityNavigation.First);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        private bool CanExecuteLastEntityCommand
        {
            get
            {
                if (this.MainVM != null && this.MainVM.WorkspacesCV != null && this.MainVM.WorkspacesCV.CurrentItem != null && this.MainVM.WorkspacesCV.CurrentItem.GetType() == typeof(ManageCustomersViewModel) && this.CurrentViewMode != ViewMode.AddNew)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public SimpleCommand<object, object> LastEntityCommand { get; private set; }

        private void ExecuteLastEntityCommand()
        {
            try
            {
                this.MoveSelectEntity(EntityNavigation.Last);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        private bool CanExecuteSetAsDefaultEnquiryCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> SetAsDefaultEnquiryCommand{ get; private set; }

        /// <summary>
        /// The parameter must be a boxed int tab index. It becomes the tab selected whenever this
        /// view later enters Enquiry mode. A parameter of any other type fails the unboxing and is
        /// reported by the catch.
        /// </summary>
        private void ExecuteSetAsDefaultEnquiryCommand(object args)
        {
            try
            {
                this.CurrentUserSession.UserPreferenceContext.Customer_DefaultSelectedTabEnquiry = (int)args;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
            }
        }

        #endregion

        private DOCustomer _currentCustomer;

        /// <summary>
        /// Gets/Sets the CurrentCustomer property
        /// </summary>
        /// <returns></returns>
        public DOCustomer CurrentCustomer
        {
            get { return _currentCustomer; }
            // Assigning the same instance again does nothing. A new instance is snapshotted,
            // spread into the wrappers and child view models by ConvertDataModelToViewModel, and
            // retitled for Edit or Enquiry. In AddNew the title is set by the CurrentViewMode
            // setter instead.
            set
            {
                if (_currentCustomer == value) return;
                _currentCustomer = value;
                _originalCustomer = GlobalFunctions.DeepClone<DOCustomer>(_currentCustomer);
                this.ConvertDataModelToViewModel();

                if (this._currentViewMode == ViewMode.Edit)
                {
                    this.SetDisplayName("Edit");
                }
                else if(this._currentViewMode == ViewMode.Enquiry)
                {
                    this.SetDisplayName("Enquire");
                }
                
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentCustomerEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CurrentCustomer);

        private ViewMode _currentViewMode;

        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            // There is no same-value check, so every assignment reapplies editability, titles and
            // messages. SetMode runs first and the setting-driven overrides run after it. That
            // order keeps auto-numbered IDs and auto-built codes read-only whatever SetMode chose,
            // and reversing it would make them editable again. Edit and Enquiry build the title
            // from CurrentCustomer, so the customer must already be set.
            set
            {
                base.CurrentViewMode = value;
                _currentViewMode = value;

                // set the mode of the wrappers so they know if they can be edited (after the currentCustomer has been set)
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);

                if (this.CurrentApplicationSettingContext.Customers_AutoNumberCustomerAccountID)
                {
                    this.CustomerIDNatural.IsEditable = false;
                }

                if (this.CurrentApplicationSettingContext.Customers_AutoBuildCustomerCode)
                {
                    this.CustomerCode.IsEditable = false;
                }

                switch (_currentViewMode)
                {
                    case ViewMode.AddNew:
                        this.DisplayName = "Add Customer";
                        break;
                    case ViewMode.Edit:
                        this.SetDisplayName("Edit");
                        // In Edit the code is made read-only, which also switches off its
                        // uniqueness rule. The broadcast tells other views that an edit has begun;
                        // OnDispose broadcasts false when an Edit view is disposed.
                        this.CustomerCode.IsEditable = false;
                        Mediator.Instance.NotifyColleagues("Customers.EditingMessage", true);
                        break;
                    case ViewMode.Enquiry:
                        this.SetDisplayName("Enquire");
                        // Entering Enquiry opens the user's preferred tab. The CurrentTabIndex
                        // setter casts it to CustomerSettingTabs and creates that tab's child view
                        // model, for tabs that have one.
                        this.CurrentTabIndex = this.CurrentUserSession.UserPreferenceContext.Customer_DefaultSelectedTabEnquiry;
                        break;
                }

                NotifyPropertyChanged(_currentViewModeEventArgs);
            }
        }

        /// <summary>
        /// Set from outside this class. Together with Enquiry mode it decides whether the edit
        /// command can run.
        /// </summary>
        private bool _canEdit;

        /// <summary>
        /// Gets/Sets weather the customer can be edited.
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (_canEdit == value)
                {
                    return;
                }

                _canEdit = value;
                NotifyPropertyChanged(_canEditEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _canEditEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CanEdit);

        #region CustomerCode

        private DataWrapper<string> _customerCode;

        public DataWrapper<string> CustomerCode
        {
            get { return _customerCode; }
            private set
            {
                if (_customerCode == value) return;
                _customerCode = value;
                NotifyPropertyChanged(_customerCodeChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _customerCodeChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerCode);

        #endregion

        #region ProductLocations
        private ObservableCollection<DOProductLocation> _productLocations;

        /// <summary>
        /// A list of available product locations.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOProductLocation> ProductLocations
        {
            // Fetched from the service on the first read, without raising a change notification.
            // Assigning null makes the next read fetch the list again.
            get
            {
                if (_productLocations == null)
                {
                    _productLocations = new ObservableCollection<DOProductLocation>(CurrentClientHelper.ClientProducts.GetProductLocations(false));
                }

                return _productLocations;
            }

            set
            {
                if (_productLocations == value)
                {
                    return;
                }

                _productLocations = value;
                NotifyPropertyChanged(_productLocationsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _productLocationsEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.ProductLocations);
        #endregion

        #region CustomerIDNatural

        private DataWrapper<string> _customerIDNatural;

        public DataWrapper<string> CustomerIDNatural
        {
            get { return _customerIDNatural; }
            private set
            {
                if (_customerIDNatural == value) return;
                _customerIDNatural = value;
                NotifyPropertyChanged(_customerIDNaturalChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _customerIDNaturalChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerIDNatural);

        #endregion

        #region FirstName

        private DataWrapper<string> _firstName;

        public DataWrapper<string> FirstName
        {
            get { return _firstName; }
            private set
            {
                if (_firstName == value) return;
                _firstName = value;
                // Unsubscribing before subscribing keeps at most one subscription of this handler
                // on the wrapper.
                this._firstName.PropertyChanged -= this._firstName_PropertyChanged;
                this._firstName.PropertyChanged += this._firstName_PropertyChanged;
                NotifyPropertyChanged(_firstNameChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _firstNameChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.FirstName);

        #endregion

        #region LastName

        private DataWrapper<string> _lastName;

        public DataWrapper<string> LastName
        {
            get { return _lastName; }
            private set
            {
                if (_lastName == value) return;
                _lastName = value;
                this._lastName.PropertyChanged -= this._lastName_PropertyChanged;
                this._lastName.PropertyChanged += this._lastName_PropertyChanged;
                NotifyPropertyChanged(_lastNameChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _lastNameChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.LastName);

        #endregion

        #region TradingName

        private DataWrapper<string> _tradingName;

        public DataWrapper<string> TradingName
        {
            get { return _tradingName; }
            private set
            {
                if (_tradingName == value) return;
                _tradingName = value;
                this._tradingName.PropertyChanged -= this._name_PropertyChanged;
                this._tradingName.PropertyChanged += this._name_PropertyChanged;
                NotifyPropertyChanged(_tradingNameChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _tradingNameChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.TradingName);

        /// <summary>
        /// Any property change on the trading-name wrapper rebuilds the code. BuildCustomerCode
        /// itself decides whether to act, which it does only in AddNew with auto-built codes.
        /// </summary>
        private void _name_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.BuildCustomerCode();
        }

        /// <summary>
        /// After rebuilding the code, the last-name value is written back to itself because the
        /// last-name rule depends on the first name. The last-name handler is detached around that
        /// write. If the write raises PropertyChanged, the two handlers therefore cannot keep
        /// triggering each other.
        /// </summary>
        private void _firstName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.BuildCustomerCode();
            this._lastName.PropertyChanged -= this._lastName_PropertyChanged;
            this.LastName.DataValue = this.LastName.DataValue;
            this._lastName.PropertyChanged += this._lastName_PropertyChanged;
        }

        /// <summary>
        /// Mirror of the first-name handler. It rebuilds the code, then writes the first-name value
        /// back to itself with the first-name handler detached, because the first-name rule depends
        /// on the last name.
        /// </summary>
        private void _lastName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.BuildCustomerCode();
            this._firstName.PropertyChanged -= this._firstName_PropertyChanged;
            this.FirstName.DataValue = this.FirstName.DataValue;
            this._firstName.PropertyChanged += this._firstName_PropertyChanged;
        }

        #endregion

        #region LegalName

        private DataWrapper<string> _legalName;

        public DataWrapper<string> LegalName
        {
            get { return _legalName; }
            private set
            {
                if (_legalName == value) return;
                _legalName = value;
                NotifyPropertyChanged(_legalNameChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _legalNameChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.LegalName);

        #endregion

        #region CustomerAccountType

        private CustomerAccountType _customerAccountType;

        [DataMember]
        public virtual CustomerAccountType CustomerAccountType
        {
            get
            {
                return _customerAccountType;
            }

            set
            {
                if (_customerAccountType == value)
                {
                    return;
                }

                // After the type changes, each rule-bearing wrapper except the code and the
                // account ID has its value written back to itself, because the name rules switch
                // between Person and Business. If those writes raise PropertyChanged, the name
                // handlers also rebuild the code, whose Person and Business branches use different
                // names.
                _customerAccountType = value;
                this.FirstName.DataValue = this.FirstName.DataValue;
                this.LastName.DataValue = this.LastName.DataValue;
                this.LegalName.DataValue = this.LegalName.DataValue;
                this.TradingName.DataValue = this.TradingName.DataValue;
                this.CustomerType.DataValue = this.CustomerType.DataValue;
                this.CustomerGroup.DataValue = this.CustomerGroup.DataValue;
                this.CustomerSalesRep.DataValue = this.CustomerSalesRep.DataValue;
                this.CustomerManager.DataValue = this.CustomerManager.DataValue;
                this.CustomerAddress1.DataValue = this.CustomerAddress1.DataValue;
                this.CustomerAddress2.DataValue = this.CustomerAddress2.DataValue;
                this.StreetNumber.DataValue = this.StreetNumber.DataValue;
                this.CustomerPostCode.DataValue = this.CustomerPostCode.DataValue;
                NotifyPropertyChanged(_customerAccountTypeEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customerAccountTypeEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerAccountType);

        #endregion
        #region CustomerTypes

        private ObservableCollection<DOLookupExternal> _customerTypes;

        /// <summary>
        /// A list of customer types.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> CustomerTypes
        {
            get
            {
                // Loaded lazily from the cached lookup service. The message sink sets it to null
                // so the next read fetches it again. The CustomerType setter and
                // ConvertDataModelToViewModel both match codes and IDs against this list.
                if (this._customerTypes == null)
                {
                    this._customerTypes = new ObservableCollection<DOLookupExternal>(this.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.CustomerTypeV2, false));
                }

                return this._customerTypes;
            }

            set
            {
                if (this._customerTypes == value)
                {
                    return;
                }

                this._customerTypes = value;
                this.NotifyPropertyChanged(_customerTypesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerTypesEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerTypes);
        #endregion
        #region CustomerType

        private DataWrapper<string> _customerType;

        public DataWrapper<string> CustomerType
        {
            get { return _customerType; }
            // Assigned only in the constructor, so the lookup list is fetched at that point. The
            // match runs against the new wrapper's initial value, and later edits to the wrapper
            // do not pass through this setter. A match copies its LookupID onto CurrentCustomer,
            // while no match leaves the customer untouched.
            private set
            {
                if (_customerType == value) return;
                _customerType = value;

                // Set the customer type ID of the current customer.
                DOLookupExternal customerTypeDataModel = CustomerTypes.FirstOrDefault(x => x.Code == this._customerType.DataValue);
                if (customerTypeDataModel != null)
                {
                    CurrentCustomer.CustomerTypeID = customerTypeDataModel.LookupID;
                }

                NotifyPropertyChanged(_customerTypeChangeArgs);
            }
        }
        private static readonly PropertyChangedEventArgs _customerTypeChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerType);

        #endregion

        #region CustomerGroup

        private static readonly PropertyChangedEventArgs _customerGroupChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerGroup);
        private DataWrapper<string> _customerGroup;

        public DataWrapper<string> CustomerGroup
        {
            get
            {
                return this._customerGroup;
            }

            private set
            {
                if (this._customerGroup == value) return;
                this._customerGroup = value;
                // The availability flag is taken from the user's role when the wrapper is
                // assigned, which happens once in the constructor. A role change during the
                // session is therefore not picked up by this view model.
                this.IsCustomerGroupAvailable = this.CurrentUserSession.HasRoleCustomers_Manage_Tabs_Details_CustomerGroup;
                this.NotifyPropertyChanged(_customerGroupChangeArgs);
            }
        }

        #endregion

        #region CustomerSalesRep

        private DataWrapper<string> _customerSalesRep;
        private static readonly PropertyChangedEventArgs _customerSalesRepChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerSalesRep);

        public DataWrapper<string> CustomerSalesRep
        {
            get
            {
                return this._customerSalesRep;
            }

            private set
            {
                if (this._customerSalesRep == value) return;
                this._customerSalesRep = value;
                // Same pattern as the customer group: the sales-rep availability comes from the
                // user's role, read once when the constructor assigns the wrapper.
                this.IsSalesRepAvailable = this.CurrentUserSession.HasRoleCustomers_Manage_Tabs_Details_SalesRep;
                this.NotifyPropertyChanged(_customerSalesRepChangeArgs);
            }
        }

        #endregion 

        #region CustomerManager

        private DataWrapper<string> _customerManager;
        private static readonly PropertyChangedEventArgs _customerManagerChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerManager);

        public DataWrapper<string> CustomerManager
        {
            get
            {
                return this._customerManager;
            }

            private set
            {
                if (this._customerManager == value) return;
                this._customerManager = value;
                // Same pattern for the manager field: the role check runs once, when the
                // constructor assigns the wrapper.
                this.IsManagerAvailable = this.CurrentUserSession.HasRoleCustomers_Manage_Tabs_Details_Manager;
                this.NotifyPropertyChanged(_customerManagerChangeArgs);
            }
        }

        #endregion 

        #region CustomerAddress1

        private static readonly PropertyChangedEventArgs _customerAddress1ChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerAddress1);
        private DataWrapper<string> _customerAddress1;

        public DataWrapper<string> CustomerAddress1
        {
            get
            {
                return this._customerAddress1;
            }

            private set
            {
                if (this._customerAddress1 == value) return;
                this._customerAddress1 = value;
                this.NotifyPropertyChanged(_customerAddress1ChangeArgs);
            }
        }

        #endregion

        #region CustomerStreetNumber

        private static readonly PropertyChangedEventArgs _streetNumberChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.StreetNumber);
        private DataWrapper<string> _streetNumber;

        public DataWrapper<string> StreetNumber
        {
            get
            {
                return this._streetNumber;
            }

            private set
            {
                if (this._streetNumber == value) return;
                this._streetNumber = value;
                this.NotifyPropertyChanged(_streetNumberChangeArgs);
            }
        }

        #endregion

        #region CustomerAddress2

        private DataWrapper<string> _customerAddress2;
        private static readonly PropertyChangedEventArgs _customerAddress2ChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerAddress2);

        public DataWrapper<string> CustomerAddress2
        {
            get
            {
                return this._customerAddress2;
            }

            private set
            {
                if (this._customerAddress2 == value) return;
                this._customerAddress2 = value;
                this.NotifyPropertyChanged(_customerAddress2ChangeArgs);
            }
        }

        #endregion

        #region CustomerPostCode

        private DataWrapper<string> _customerPostCode;
        private static readonly PropertyChangedEventArgs _customerPostCodeChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerPostCode);

        public DataWrapper<string> CustomerPostCode
        {
            get
            {
                return this._customerPostCode;
            }

            private set
            {
                if (this._customerPostCode == value) return;
                this._customerPostCode = value;
                this.NotifyPropertyChanged(_customerPostCodeChangeArgs);
            }
        }

        #endregion

        #region MarketingTypes

        private ObservableCollection<DOLookupExternal> _marketingTypes;

        /// <summary>
        /// A list of marketing types.
        /// </summary>
        [DataMember]
        public virtual ObservableCollection<DOLookupExternal> MarketingTypes
        {
            // Same lazy load as CustomerTypes, for marketing types. The message sink clears it
            // when that lookup type changes.
            get
            {
                if (this._marketingTypes == null)
                {
                    this._marketingTypes = new ObservableCollection<DOLookupExternal>(this.CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.MarketingType, false));
                }

                return this._marketingTypes;
            }

            set
            {
                if (this._marketingTypes == value)
                {
                    return;
                }

                this._marketingTypes = value;
                this.NotifyPropertyChanged(_marketingTypesEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _marketingTypesEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.MarketingTypes);
        #endregion

        #region InternalNotes

        private DataWrapper<string> _internalNotes;
        private static readonly PropertyChangedEventArgs _internalNotesChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.InternalNotes);

        public DataWrapper<string> InternalNotes
        {
            get
            {
                return this._internalNotes;
            }

            private set
            {
                if (this._internalNotes == value) return;
                this._internalNotes = value;
                this.NotifyPropertyChanged(_internalNotesChangeArgs);
            }
        }
        #endregion

        #region PromptNotes

        private DataWrapper<string> _promptNotes;
        private static readonly PropertyChangedEventArgs _promptNotesChangeArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.PromptNotes);

        public DataWrapper<string> PromptNotes
        {
            get
            {
                return this._promptNotes;
            }

            private set
            {
                if (this._promptNotes == value) return;
                this._promptNotes = value;
                this.NotifyPropertyChanged(_promptNotesChangeArgs);
            }
        }

        #endregion

        #region DeliveryAddressesVM

        private ManageAssociatedContactViewModel _deliveryAddressesVM;

        public virtual ManageAssociatedContactViewModel DeliveryAddressesVM
        {
            get
            {
                // Reading the property creates the child on demand, and the save path relies on
                // this when it checks for a default delivery address. ConvertDataModelToViewModel
                // nulls it, so the next read builds a child for the new customer.
                this.InitializeDeliveryAddressesVM();
                return this._deliveryAddressesVM;
            }

            set
            {
                if (this._deliveryAddressesVM == value)
                {
                    return;
                }

                this._deliveryAddressesVM = value;
                this.NotifyPropertyChanged(_deliveryAddressesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _deliveryAddressesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.DeliveryAddressesVM);
        #endregion

        #region CustomFieldVM

        private EntityCustomFieldViewModel _customFieldVM;

        public EntityCustomFieldViewModel CustomFieldVM
        {
            get
            {
                // Created lazily. ValidateForm forces its creation so that custom-field errors are
                // checked before every save, even when the tab was never opened.
                this.InitializeCustomFieldVM();
                return this._customFieldVM;
            }

            set
            {
                if (this._customFieldVM == value)
                {
                    return;
                }

                this._customFieldVM = value;
                this.NotifyPropertyChanged(_customFieldVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customFieldVMEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomFieldVM);
        #endregion

        #region ContactDetailVM

        private PartyDetailsViewModel _contactDetailVM;

        public virtual PartyDetailsViewModel ContactDetailVM
        {
            get
            {
                this.InitializeContactDetailVM();
                return this._contactDetailVM;
            }

            set
            {
                if (this._contactDetailVM == value)
                {
                    return;
                }

                this._contactDetailVM = value;
                this.NotifyPropertyChanged(_contactDetailVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _contactDetailVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.ContactDetailVM);
        #endregion

        #region InternalNotesVM

        private CombinedNotesViewModel _internalNotesVM;

        public virtual CombinedNotesViewModel InternalNotesVM
        {
            get
            {
                this.InitializeInternalNotesVM();
                return this._internalNotesVM;
            }

            set
            {
                if (this._internalNotesVM == value)
                {
                    return;
                }

                this._internalNotesVM = value;
                this.NotifyPropertyChanged(_internalNotesVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _internalNotesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.InternalNotesVM);
        #endregion

        #region ImagesVM
        private ImagesViewModel _imagesVm;

        public virtual ImagesViewModel ImagesVM
        {
            get
            {
                this.InitializeImagesVM();
                return this._imagesVm;
            }

            set
            {
                if (this._imagesVm == value)
                {
                    return;
                }

                this._imagesVm = value;
                this.NotifyPropertyChanged(_imagesVmEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _imagesVmEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.ImagesVM);
        #endregion

        #region DocumentsVM

        private DocumentsViewModel _documentsVM;

        public virtual DocumentsViewModel DocumentsVM
        {
            get
            {
                this.InitializeDocumentsVM();
                return this._documentsVM;
            }

            set
            {
                if (this._documentsVM == value)
                {
                    return;
                }

                this._documentsVM = value;
                this.NotifyPropertyChanged(_documentsVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _documentsVMEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.DocumentsVM);
        #endregion

        #region CustomerContactVM

        private ManageContactViewModel _customerContactVM;

        public virtual ManageContactViewModel CustomerContactVM
        {
            get
            {
                // Unlike the other child properties, this getter does not create the child. The
                // child appears only after selecting the CustomerContacts tab runs
                // InitializeCustomerContactVM.
                return _customerContactVM;
            }

            set
            {
                if (_customerContactVM == value)
                {
                    return;
                }

                _customerContactVM = value;
                NotifyPropertyChanged(_customerContactVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customerContactVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerContactVM);
        #endregion

        #region EmailLinksVM

        private EmailLinksViewModel _emailLinksVM;

        public virtual EmailLinksViewModel EmailLinksVM
        {
            get
            {
                this.InitializeEmailLinksVM();
                return this._emailLinksVM;
            }

            set
            {
                if (this._emailLinksVM == value)
                {
                    return;
                }

                this._emailLinksVM = value;
                this.NotifyPropertyChanged(_emailLinksVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _emailLinksVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.EmailLinksVM);
        #endregion

        #region TermsPricingVM

        private CustomerTermsPricingViewModel _termsPricingVM;

        public virtual CustomerTermsPricingViewModel TermsPricingVM
        {
            get
            {
                this.InitializeTermsPricingVM();
                return this._termsPricingVM;
            }
            set
            {
                if (this._termsPricingVM == value)
                {
                    return;
                }

                this._termsPricingVM = value;
                this.NotifyPropertyChanged(_termsPricingVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _termsPricingVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.TermsPricingVM);
        #endregion

        #region ContractRatesVM

        private CustomerContractRateViewModel _contractRatesVM;

        public CustomerContractRateViewModel ContractRatesVM
        {
            get
            {
                this.InitializeContractRatesVM();
                return this._contractRatesVM;
            }

            set
            {
                if (this._contractRatesVM == value)
                {
                    return;
                }

                this._contractRatesVM = value;
                this.NotifyPropertyChanged(_contractRatesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _contractRatesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.ContractRatesVM);

        #endregion

        #region PeriodicChargesVM

        private PeriodicChargesViewModel _periodicChargesVM;

        public virtual PeriodicChargesViewModel PeriodicChargesVM
        {
            get
            {
                this.InitializePeriodicChargesVM();
                return this._periodicChargesVM;
            }

            set
            {
                if (this._periodicChargesVM == value)
                {
                    return;
                }

                this._periodicChargesVM = value;
                this.NotifyPropertyChanged(_periodicChargesVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _periodicChargesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.PeriodicChargesVM);

        #endregion

        #region TransactionVM

        private CustomerTransactionViewModel _transactionVM;

        public CustomerTransactionViewModel TransactionVM
        {
            get
            {
                this.InitializeTransactionVM();
                return this._transactionVM;
            }
            set
            {
                if (this._transactionVM == value)
                {
                    return;
                }

                this._transactionVM = value;
                this.NotifyPropertyChanged(_transactionVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _transactionVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.TransactionVM);
        #endregion

        #region CustomerHistoryVM

        private CustomerHistoryViewModel _customerHistoryVM;

        public virtual CustomerHistoryViewModel CustomerHistoryVM
        {
            get
            {
                this.InitializeCustomerHistoryVM();
                return this._customerHistoryVM;
            }

            set
            {
                if (this._customerHistoryVM == value)
                {
                    return;
                }
                this._customerHistoryVM = value;
                this.NotifyPropertyChanged(_customerHistoryVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerHistoryVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerHistoryVM);
        #endregion

        #region BalancesVM
        private CustomerBalancesViewModel _balancesVM;

        public virtual CustomerBalancesViewModel BalancesVM
        {
            get
            {
                this.InitializeBalancesVM();
                return this._balancesVM;
            }

            set
            {
                if (this._balancesVM == value)
                {
                    return;
                }

                this._balancesVM = value;
                this.NotifyPropertyChanged(_balancesVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _balancesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.BalancesVM);
        #endregion

        #region BackOrderVM

        private CustomerBackOrderViewModel _backOrderVM;
        public CustomerBackOrderViewModel BackOrderVM
        {
            get
            {
                this.InitializeBackOrderVM();
                return this._backOrderVM;
            }

            set
            {
                if (this._backOrderVM == value)
                {
                    return;
                }

                this._backOrderVM = value;
                this.NotifyPropertyChanged(_backOrderVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _backOrderVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.BackOrderVM);
        #endregion

        #region LayoutsVM

        private CustomerLayoutSetupViewModel _layoutsVM;

        public CustomerLayoutSetupViewModel LayoutsVM
        {
            get
            {
                this.InitializeLayoutsVM();
                return this._layoutsVM;
            }

            set
            {
                if (this._layoutsVM == value)
                {
                    return;
                }
                this._layoutsVM = value;
                this.NotifyPropertyChanged(_layoutsVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _layoutsVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.LayoutsVM);
        #endregion

        #region CustomerOutstandingVM
        private CustomerOutstandingViewModel _customerOutstandingVM;

        public CustomerOutstandingViewModel CustomerOutstandingVM
        {
            get
            {
                this.InitializeCustomerOutstandingVM();
                return this._customerOutstandingVM;
            }

            set
            {
                if (this._customerOutstandingVM == value)
                {
                    return;
                }

                this._customerOutstandingVM = value;
                this.NotifyPropertyChanged(_customerOutstandingVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerOutstandingVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerOutstandingVM);
        #endregion

        #region CustomerSalesBudgetVM
        private CustomerSalesBudgetViewModel _customerSalesBudgetVM;
        public CustomerSalesBudgetViewModel CustomerSalesBudgetVM
        {
            get
            {
                this.InitializeCustomerSalesBudgetVM();
                return this._customerSalesBudgetVM;
            }

            set
            {
                if (this._customerSalesBudgetVM == value)
                {
                    return;
                }

                this._customerSalesBudgetVM = value;
                this.NotifyPropertyChanged(_customerSalesBudgetVMEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _customerSalesBudgetVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerSalesBudgetVM);

        #endregion

        #region InvoicesVM
        private CustomerInvoicesViewModel _invoicesVM;

        public CustomerInvoicesViewModel InvoicesVM
        {
            get
            {
                this.InitializeInvoicesVM();
                return this._invoicesVM;
            }

            set
            {
                if (this._invoicesVM == value)
                {
                    return;
                }

                this._invoicesVM = value;
                this.NotifyPropertyChanged(_invoicesVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _invoicesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.InvoicesVM);
        #endregion

        #region CustomerQuotesVM
        private CustomerQuotesViewModel _customerQuotesVM;

        public CustomerQuotesViewModel CustomerQuotesVM
        {
            get
            {
                this.InitializeCustomerQuotesVM();
                return this._customerQuotesVM;
            }

            set
            {
                if (this._customerQuotesVM == value)
                {
                    return;
                }

                this._customerQuotesVM = value;
                this.NotifyPropertyChanged(_customerQuotesVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _customerQuotesVMEventArgs = InfObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerQuotesVM);
        #endregion

        #region CurrentTabIndexProperty
        private int _currentTabIndex;

        public int CurrentTabIndex
        {
            get
            {
                return this._currentTabIndex;
            }

            set
            {
                // There is no equality check, so assigning the current index again re-runs
                // SetupTabs. ConvertDataModelToViewModel relies on this to rebuild the open tab's
                // child after clearing it. The index is cast directly to CustomerSettingTabs, so
                // index 11 becomes TermsPricing and builds the terms view model.
                this._currentTabIndex = value;
                this.CustomerSettingTab = (CustomerSettingTabs)this._currentTabIndex;
                this.NotifyPropertyChanged(_currentTabIndexEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _currentTabIndexEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CurrentTabIndex);
        #endregion

        #region Customer setting tab

        private CustomerSettingTabs _customerSettingTab;
        public static readonly PropertyChangedEventArgs _productSettingTabEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.CustomerSettingTab); 

        /// <summary>
        /// Gets/Sets the Customer Setting Tab property
        /// </summary>
        /// <returns></returns>
        public CustomerSettingTabs CustomerSettingTab
        {
            get
            {
                return this._customerSettingTab;
            }

            set
            {
                // Calls SetupTabs on every assignment. SetupTabs creates the tab's child only if
                // it is still null, so repeating a tab does not duplicate it.
                this._customerSettingTab = value;
                this.SetupTabs(this._customerSettingTab);
                this.NotifyPropertyChanged(_productSettingTabEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Valid only if the base rules and every collected wrapper are valid. ValidateForm starts
        /// from this value and then adds custom-field errors.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }
     
        /// <summary>
        /// The lock release and the editing-ended broadcast happen only when the view is disposed
        /// in Edit mode; an AddNew or Enquiry view skips both. An error while releasing is logged
        /// but not shown, since the view is closing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (this.CurrentViewMode == ViewMode.Edit)
            {
                Mediator.Instance.NotifyColleagues("Customers.EditingMessage", false);

                try
                {
                    CurrentClientHelper.ClientAudit.ReleaseLockByType2(typeof(DOCustomer).FullName, this.CurrentCustomer.CustomerID, CurrentUserSession.User.UserID);
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ERR1000_General);
                }
            }
        }

        /// <summary>
        /// Closing is not vetoed here, even with unsaved edits; OnDispose handles the lock when the
        /// view goes away.
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Defaults to true. The other availability flags start false until the constructor assigns
        /// their wrappers and reads the user's roles.
        /// </summary>
        private bool _isTermsPricingAvailable = true;

        public bool IsTermsPricingAvailable
        {
            get
            {
                return this._isTermsPricingAvailable;
            }

            set
            {
                if (this._isTermsPricingAvailable == value)
                {
                    return;
                }

                this._isTermsPricingAvailable = value;
                this.NotifyPropertyChanged(_isTermsPricingAvailableEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isTermsPricingAvailableEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.IsTermsPricingAvailable);

        private bool _isSalesRepAvailable;

        public bool IsSalesRepAvailable
        {
            get
            {
                return this._isSalesRepAvailable;
            }

            set
            {
                if (this._isSalesRepAvailable == value)
                {
                    return;
                }

                this._isSalesRepAvailable = value;
                this.NotifyPropertyChanged(isSalesRepAvailableEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs isSalesRepAvailableEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.IsSalesRepAvailable);

        private bool _isManagerAvailable;

        public bool IsManagerAvailable
        {
            get
            {
                return this._isManagerAvailable;
            }

            set
            {
                if (this._isManagerAvailable == value)
                {
                    return;
                }

                this._isManagerAvailable = value;
                this.NotifyPropertyChanged(isManagerAvailableEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs isManagerAvailableEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.IsManagerAvailable);

        private bool _isCustomerGroupAvailable;

        public bool IsCustomerGroupAvailable
        {
            get
            {
                return this._isCustomerGroupAvailable;
            }

            set
            {
                if (this._isCustomerGroupAvailable == value)
                {
                    return;
                }

                this._isCustomerGroupAvailable = value;
                this.NotifyPropertyChanged(isCustomerGroupAvailableEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs isCustomerGroupAvailableEventArgs = ObservableHelper.CreateArgs<AddEditCustomerViewModel>(x => x.IsCustomerGroupAvailable);
        #endregion

        #region Helper Functions
        /// <summary>
        /// Builds a title of code, name, then mode. For a Person with code ALONGNA and full name
        /// Ann Longname in Edit mode, it yields "ALONGNA - Ann Longname - Edit Customer". Business
        /// accounts use the contact's company name instead, and any other account type leaves
        /// DisplayName unchanged. It reads CurrentCustomer and its ContactDetail, so both must be
        /// set.
        /// </summary>
        private void SetDisplayName(string viewMode)
        {
            switch (CurrentCustomer.CustomerAccountType)
            {
                case CustomerAccountType.Business:
                    this.DisplayName = string.Format("{1} - {2} - {0} Customer", viewMode, this.CustomerCode.DataValue, this.CurrentCustomer.ContactDetail.CompanyName);
                    break;
                case CustomerAccountType.Person:
                    this.DisplayName = string.Format("{1} - {2} - {0} Customer", viewMode, this.CustomerCode.DataValue, this.CurrentCustomer.ContactDetail.FullName);
                    break;
            }
        }

        /// <summary>
        /// Collects every problem into one message instead of stopping at the first. It adds the
        /// descriptions of each invalid wrapper's broken rules, then the custom-field errors. Any
        /// entry makes the form invalid, and the whole list is shown once as information.
        /// InitializeCustomFieldVM runs first so custom fields are checked even when their tab was
        /// never opened.
        /// </summary>
        private bool ValidateForm()
        {
            bool valid = this.IsValid;
            StringBuilder errors = new StringBuilder("Please address the following errors:");
            errors.AppendLine(Environment.NewLine);

            foreach (DataWrapperBase base2 in _cachedListOfDataWrappers)
            {
                if (!base2.IsValid)
                {
                    foreach (Rule rule in base2.GetBrokenRules())
                    {
                        errors.AppendLine(rule.Description);
                    }

                    valid = false;
                }
            }

            this.InitializeCustomFieldVM();
            foreach (string str in this.CustomFieldVM.Errors)
            {
                errors.AppendLine(str);
                valid = false;
            }

            if (!valid)
            {
                _messageBoxService.ShowInformation(errors.ToString());
            }

            return valid;
        }

        /// <summary>
        /// Copies the editable state back onto CurrentCustomer before saving. The contact-detail
        /// child translates first and the wrapper values are written afterwards. Anything the
        /// translation wrote to the name, address, street number or post code fields is therefore
        /// replaced by the wrapper values. LegalName and CustomerType are not copied here.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            if (this._contactDetailVM != null)
            {
                this._contactDetailVM.TranslateViewModelToDOPartyDetail();
            }

            this.CurrentCustomer.CustomerCode = this.CustomerCode.DataValue;
            this.CurrentCustomer.CustomerIDNatural = this.CustomerIDNatural.DataValue;
            this.CurrentCustomer.ContactDetail.FirstName = this.FirstName.DataValue;
            this.CurrentCustomer.ContactDetail.LastName = this.LastName.DataValue;
            this.CurrentCustomer.TradingName = this.TradingName.DataValue;
            this.CurrentCustomer.CustomerAccountType = this.CustomerAccountType;
            this.CurrentCustomer.InternalNotes = this.InternalNotes.DataValue;
            this.CurrentCustomer.PromptNotes = this.PromptNotes.DataValue;
            this.CurrentCustomer.ContactDetail.Address1 = this.CustomerAddress1.DataValue;
            this.CurrentCustomer.ContactDetail.Address2 = this.CustomerAddress2.DataValue;
            this.CurrentCustomer.ContactDetail.StreetNumber = this.StreetNumber.DataValue;
            this.CurrentCustomer.ContactDetail.PostCode = this.CustomerPostCode.DataValue;
            // Tests the field rather than the property, so custom fields are copied only if their
            // child already exists, and none is created here.
            if (this._customFieldVM != null && this.CustomFieldVM.CustomFields != null)
            {
                this.CurrentCustomer.CustomFields = this.CustomFieldVM.CustomFields.ToList();
            }

            // Reading LayoutsVM creates the layouts child if it is absent. That makes the
            // left-hand check pass, and the layout settings are copied on every save that has a
            // layouts customer set.
            if (this.LayoutsVM != null && this.LayoutsVM.CurrentCustomer != null)
            {
                this.CurrentCustomer.InvoiceLayoutEnum = this.LayoutsVM.CurrentCustomer.InvoiceLayoutEnum;
                this.CurrentCustomer.InvoiceLayoutCount = this.LayoutsVM.CurrentCustomer.InvoiceLayoutCount;
                this.CurrentCustomer.QuoteLayoutEnum = this.LayoutsVM.CurrentCustomer.QuoteLayoutEnum;
                this.CurrentCustomer.QuoteLayoutCount = this.LayoutsVM.CurrentCustomer.QuoteLayoutCount;
                this.CurrentCustomer.PackingSlipLayoutEnum = this.LayoutsVM.CurrentCustomer.PackingSlipLayoutEnum;
                this.CurrentCustomer.PackingSlipLayoutCount = this.LayoutsVM.CurrentCustomer.PackingSlipLayoutCount;
                this.CurrentCustomer.InvoicesEmailLayoutEnum = this.LayoutsVM.CurrentCustomer.InvoicesEmailLayoutEnum;
                this.CurrentCustomer.QuotesEmailLayoutEnum = this.LayoutsVM.CurrentCustomer.QuotesEmailLayoutEnum;
                this.CurrentCustomer.StatementsEmailLayoutEnum = this.LayoutsVM.CurrentCustomer.StatementsEmailLayoutEnum;
            }
        }

        /// <summary>
        /// Clears nine child view models so their getters rebuild them for the new customer, then
        /// loads the wrappers. If the wrapper writes raise PropertyChanged, the name handlers run.
        /// In AddNew with auto-built codes, the code loaded first can then be replaced by one built
        /// from the names. CustomerAccountType is assigned after the names so its setter reapplies
        /// the name rules under the new type.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            if (this.CurrentCustomer != null)
            {
                this.InternalNotesVM = null;
                this.ImagesVM = null;
                this.DocumentsVM = null;
                this.DeliveryAddressesVM = null;
                this.TermsPricingVM = null;
                this.ContactDetailVM = null;
                this.CustomFieldVM = null;
                this.ContractRatesVM = null;
                this.PeriodicChargesVM = null;

                this.CustomerCode.DataValue = this.CurrentCustomer.CustomerCode;
                this.CustomerIDNatural.DataValue = this.CurrentCustomer.CustomerIDNatural.ToString();
                this.FirstName.DataValue = this.CurrentCustomer.ContactDetail.FirstName;
                this.LastName.DataValue = this.CurrentCustomer.ContactDetail.LastName;
                this.TradingName.DataValue = this.CurrentCustomer.TradingName;
                this.LegalName.DataValue = this.CurrentCustomer.LegalName;
                this.CustomerAccountType = this.CurrentCustomer.CustomerAccountType;
                this.InternalNotes.DataValue = this.CurrentCustomer.InternalNotes;
                this.PromptNotes.DataValue = this.CurrentCustomer.PromptNotes;
                this.CustomerAddress1.DataValue = this.CurrentCustomer.ContactDetail.Address1;
                this.CustomerAddress2.DataValue = this.CurrentCustomer.ContactDetail.Address2;
                this.StreetNumber.DataValue = this.CurrentCustomer.ContactDetail.StreetNumber;
                this.CustomerPostCode.DataValue = this.CurrentCustomer.ContactDetail.PostCode;

                // A CustomerTypeID of 0 is treated as no type and leaves the wrapper as it was. A
                // nonzero ID with no match in the list sets the wrapper to null.
                if (this.CurrentCustomer.CustomerTypeID != 0)
                {
                    DOLookupExternal currentCustomerType = this.CustomerTypes.FirstOrDefault(x => x.LookupID == this.CurrentCustomer.CustomerTypeID);
                    this.CustomerType.DataValue = currentCustomerType != null ? currentCustomerType.Code : null;
                }

                // Re-assigning the current index re-runs SetupTabs, which recreates the open tab's
                // child that was cleared above.
                this.CurrentTabIndex = this._currentTabIndex;
            }
        }

        /// <summary>
        /// Acts only in AddNew with auto-built codes. A Person code is the first letter of the
        /// first name plus up to six characters of the last name. A Business code is the trading
        /// name with spaces removed, cut to seven characters. For example, Ann and Longname give
        /// "A" + "Longna", upper-cased to ALONGNA, and a trading name of North Hill Supplies gives
        /// NORTHHI. When no text comes out of either branch, the code is left unchanged.
        /// </summary>
        private void BuildCustomerCode()
        {
            if (this.CurrentViewMode == ViewMode.AddNew && this.CurrentApplicationSettingContext.Customers_AutoBuildCustomerCode)
            {
                string test = string.Empty;
                string lastPart = string.Empty;
                if (this.CustomerAccountType == CustomerAccountType.Person)
                {
                    if (!string.IsNullOrWhiteSpace(this._firstName.DataValue))
                    {
                        lastPart = this._firstName.DataValue.Substring(0, 1);
                    }

                    if (!string.IsNullOrWhiteSpace(this._lastName.DataValue))
                    {
                        lastPart += this._lastName.DataValue.Length >= 6 ? this._lastName.DataValue.Substring(0, 6) : this._lastName.DataValue.Substring(0, this._lastName.DataValue.Length);
                    }
                }
                else
                {
                    var withoutSpacKey = (this._tradingName.DataValue ?? string.Empty).Replace(" ", "");
                    lastPart = withoutSpacKey.Length >= 7 ? withoutSpacKey.Substring(0, 7) : withoutSpacKey.Substring(0, withoutSpacKey.Length);
                }

                if (!string.IsNullOrWhiteSpace(lastPart))
                {
                    int iteration = 0;
                    bool isUnique = false;

                    // Tries the bare code first, then appends a three-digit counter: ALONGNA,
                    // ALONGNA001, ALONGNA002 and so on, with the counter growing to four digits
                    // from 1000. Each attempt is one uniqueness call to the service with the
                    // customer's ID, and the first code reported unique is kept.
                    do
                    {
                        test = lastPart;
                        if (iteration != 0)
                        {
                            test += iteration.ToString().PadLeft(3, '0');
                        }

                        test = test.ToUpper();
                        isUnique = CurrentClientHelper.ClientCustomers.IsCustomerCodeUnique(test, this.CurrentCustomer.CustomerID);

                        iteration++;
                    }
                    while (!isUnique);

                    this.CustomerCode.DataValue = test;
                }
            }
        }

        /// <summary>
        /// In Enquiry it moves the grid's current row and loads that customer in full. In any other
        /// mode it first saves without closing the workspace, and moves only if the save succeeds.
        /// It then looks for a customer whose lock it can acquire, since the save released the lock
        /// on the previous one. The manage-customers grid's selection follows every step.
        /// </summary>
        private void MoveSelectEntity(EntityNavigation direction)
        {
            DOCustomerBase selectedCustomer = null;
            if (this.CurrentViewMode == ViewMode.Enquiry)
            {
                using (new WaitCursor())
                {
                    var manageCustomersViewModel = this.MainVM.WorkspacesCV.CurrentItem as ManageCustomersViewModel;
                    CommonFunctions.MoveEntity(direction, manageCustomersViewModel.CollectionViewCustomers);
                    selectedCustomer = manageCustomersViewModel.CollectionViewCustomers.CurrentItem as DOCustomerBase;
                    manageCustomersViewModel.SelectedCustomerResult = selectedCustomer;

                    // Assigning CurrentCustomer rebuilds the wrappers and clears the per-customer
                    // child view models for the newly loaded record.
                    this.CurrentCustomer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(selectedCustomer.CustomerID);
                }
            }
            else
            {
                if (this.CanExecuteSaveCommand && this.SaveCustomerInternal(false))
                {
                    var manageCustomersViewModel = this.MainVM.WorkspacesCV.CurrentItem as ManageCustomersViewModel;
                    // The grid's current row before moving. The search below stops if it lands on
                    // this row again.
                    var itemFromParent = manageCustomersViewModel.CollectionViewCustomers.CurrentItem as DOCustomerBase;

                    using (new WaitCursor())
                    {
                        // The loop stops at a row whose lock is acquired, or when it arrives back
                        // on the starting row. The starting row is not lock-tested inside the
                        // loop.
                        do
                        {
                            CommonFunctions.MoveEntity(direction, manageCustomersViewModel.CollectionViewCustomers);
                            // First and Last are jumps only for the first step; after that the
                            // search continues in one direction. For example, Last moves to the
                            // final row, and if that row's lock is refused the direction becomes
                            // Previous, so the rows before it are tried next.
                            direction = direction == EntityNavigation.First ? EntityNavigation.Next : direction == EntityNavigation.Last ? EntityNavigation.Previous : direction;
                            selectedCustomer = manageCustomersViewModel.CollectionViewCustomers.CurrentItem as DOCustomerBase;
                            manageCustomersViewModel.SelectedCustomerResult = selectedCustomer;
                        }
                        while (selectedCustomer != itemFromParent && !CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOCustomer).FullName, selectedCustomer.CustomerID, true, true));
                    }

                    // The chosen row is lock-tested once more. Success re-announces editing and
                    // loads the customer for editing. Failure reports that all customers were
                    // locked, returns the grid to the starting row and drops this view to Enquiry.
                    if (CurrentClientHelper.ClientAudit.AcquireLockByType2(typeof(DOCustomer).FullName, selectedCustomer.CustomerID, true, true))
                    {
                        Mediator.Instance.NotifyColleagues("Customers.EditingMessage", true);
                        this.CurrentCustomer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDFull(selectedCustomer.CustomerID);
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("All Customers were locked and could not be edited.");
                        manageCustomersViewModel.CollectionViewCustomers.MoveCurrentTo(itemFromParent);
                        this.CurrentViewMode = ViewMode.Enquiry;
                    }
                }
            }
        }

        #endregion

        #region Init methods
        /// <summary>
        /// EntityID is set before GetCustomFields so the load is made for this customer. Like the
        /// other children, it takes the view mode that is current at creation.
        /// </summary>
        private void InitializeCustomFieldVM()
        {
            if (this._customFieldVM == null)
            {
                this.CustomFieldVM = new EntityCustomFieldViewModel(MellelixEntity.Customer);
                this.CustomFieldVM.EntityID = this.CurrentCustomer.CustomerID;
                this.CustomFieldVM.GetCustomFields();
                this.CustomFieldVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.CustomFieldVM);
            }
        }

        private void InitializeCustomerOutstandingVM()
        {
            if (this._customerOutstandingVM == null)
            {
                this.CustomerOutstandingVM = new CustomerOutstandingViewModel(this.CurrentCustomer);
                this.CustomerOutstandingVM.DisplayName = "Customer Oustanding";
                this.CustomerOutstandingVM.CurrentCustomer = this.CurrentCustomer;
                this.CustomerOutstandingVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.CustomerOutstandingVM);
            }
        }

        /// <summary>
        /// Assigns the field rather than the property, so no change notification is raised. This
        /// matters because the method is called from the property's own getter.
        /// </summary>
        private void InitializeDeliveryAddressesVM()
        {
            if (this._deliveryAddressesVM == null)
            {
                this._deliveryAddressesVM = new ManageAssociatedContactViewModel(AssociatedContactType.DeliveryAddress, this.CurrentCustomer);
                this._deliveryAddressesVM.DisplayName = "Delivery Address";
                this._deliveryAddressesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this._deliveryAddressesVM);
            }
        }
        private void InitializeCustomerSalesBudgetVM()
        {
            if (this._customerSalesBudgetVM == null)
            {
                this.CustomerSalesBudgetVM = new CustomerSalesBudgetViewModel();
                this.CustomerSalesBudgetVM.DisplayName = "Customer Sales Budget";
                this.CustomerSalesBudgetVM.CurrentCustomer = this.CurrentCustomer;
                this.CustomerSalesBudgetVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.CustomerSalesBudgetVM);
            }
        }
        /// <summary>
        /// Besides the Layouts tab, the LayoutsVM getter calls this on every save through
        /// ConvertViewModelToDataModel, so the child is created by the first save if not before.
        /// </summary>
        private void InitializeLayoutsVM()
        {
            if (this._layoutsVM == null)
            {
                this.LayoutsVM = new CustomerLayoutSetupViewModel();
                this.LayoutsVM.DisplayName = "Customer Layouts";
                this.LayoutsVM.CurrentCustomer = this.CurrentCustomer;
                this.LayoutsVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.LayoutsVM);
            }
        }

        private void InitializeBackOrderVM()
        {
            if (this._backOrderVM == null)
            {
                this.BackOrderVM = new CustomerBackOrderViewModel(this.CurrentCustomer);
                this.BackOrderVM.DisplayName = "Customer Backorders";
                this.BackOrderVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.BackOrderVM);
            }
        }

        /// <summary>
        /// Unlike most children, the balances and history view models are not added to ChildVMs and
        /// are given no view mode.
        /// </summary>
        private void InitializeBalancesVM()
        {
            if (this._balancesVM == null)
            {
                this.BalancesVM = new CustomerBalancesViewModel();
                this.BalancesVM.CurrentCustomer = this.CurrentCustomer;
            }
        }
        private void InitializeCustomerHistoryVM()
        {
            if (this._customerHistoryVM == null)
            {
                this.CustomerHistoryVM = new CustomerHistoryViewModel();
                this.CustomerHistoryVM.Customer = this.CurrentCustomer;
            }
        }

        private void InitializePeriodicChargesVM()
        {
            if (this._periodicChargesVM == null)
            {
                // Built from the customer's ID alone, so it uses whatever ID the customer holds
                // when the Charges tab is first opened.
                this.PeriodicChargesVM = new PeriodicChargesViewModel(this.CurrentCustomer.CustomerID, PeriodicChargeEntityType.Customer);
                this.PeriodicChargesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.PeriodicChargesVM);
            }
        }

        private void InitializeContractRatesVM()
        {
            if (this._contractRatesVM == null)
            {
                this.ContractRatesVM = new CustomerContractRateViewModel(this.CurrentCustomer.CustomerID);
                this.ContractRatesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.ContractRatesVM);
            }
        }

        /// <summary>
        /// Is given the customer's ContactDetail object, the same object
        /// ConvertViewModelToDataModel later writes the wrapper values into.
        /// </summary>
        private void InitializeContactDetailVM()
        {
            if (this._contactDetailVM == null)
            {
                this.ContactDetailVM = new PartyDetailsViewModel();
                this.ContactDetailVM.CurrentPartyDetail = this.CurrentCustomer.ContactDetail;
                this.ContactDetailVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.ContactDetailVM);
            }
        }

        private void InitializeTermsPricingVM()
        {
            if (this._termsPricingVM == null)
            {
                this.TermsPricingVM = new CustomerTermsPricingViewModel();
                this.TermsPricingVM.CurrentCustomer = this.CurrentCustomer;
                this.TermsPricingVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.TermsPricingVM);
            }
        }
        private void InitializeEmailLinksVM()
        {
            if (this._emailLinksVM == null)
            {
                this.EmailLinksVM = new EmailLinksViewModel(this.CurrentCustomer, AssociatedContactType.CustomerContact);
                this.EmailLinksVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.EmailLinksVM);
            }
        }

        private void InitializeInvoicesVM()
        {
            if (this._invoicesVM == null)
            {
                this.InvoicesVM = new CustomerInvoicesViewModel(this.CurrentCustomer, InvoiceStatusType.Active);
                this.InvoicesVM.DisplayName = "Customer Invoices";
                this.InvoicesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.InvoicesVM);
            }
        }

        private void InitializeTransactionVM()
        {
            if (this._transactionVM == null)
            {
                this.TransactionVM = new CustomerTransactionViewModel(this.CurrentCustomer);
                this.TransactionVM.DisplayName = "Customer Transactions";
                this.TransactionVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.TransactionVM);
            }
        }

        /// <summary>
        /// Reached only from SetupTabs, since the CustomerContactVM getter does not call it.
        /// </summary>
        private void InitializeCustomerContactVM()
        {
            if (this._customerContactVM == null)
            {
                this.CustomerContactVM = new ManageContactViewModel(AssociatedContactType.CustomerContact, this.CurrentCustomer);
                this.CustomerContactVM.DisplayName = "Customer Contact";
                this.CustomerContactVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.CustomerContactVM);
            }
        }

        
        private void InitializeInternalNotesVM()
        {
            if (this._internalNotesVM == null)
            {
                // The child is handed the InternalNotes wrapper itself, the same wrapper
                // ConvertViewModelToDataModel reads when it copies the notes onto the customer.
                this.InternalNotesVM = new CombinedNotesViewModel(MellelixEntity.Customer);
                this.InternalNotesVM.Notes = this.InternalNotes;
                this.InternalNotesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.InternalNotesVM);
            }
        }

        /// <summary>
        /// Wraps the customer's Thumbnails as loaded. SaveCustomerInternal later reads this child's
        /// Thumbnails for the background upload, after clearing the list on the customer object.
        /// </summary>
        private void InitializeImagesVM()
        {
            if (this._imagesVm == null)
            {
                this.ImagesVM = new ImagesViewModel(MellelixEntity.Customer);
                this.ImagesVM.Thumbnails = new ObservableCollectionWrapper<DOResource>(this.CurrentCustomer.Thumbnails);
                this.ImagesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.ImagesVM);
            }
        }

        /// <summary>
        /// Same arrangement as images: the Documents collection built here is what
        /// SaveCustomerInternal uploads in the background.
        /// </summary>
        private void InitializeDocumentsVM()
        {
            if (this._documentsVM == null)
            {
                this.DocumentsVM = new DocumentsViewModel(MellelixEntity.Customer);
                this.DocumentsVM.Documents = new ObservableCollectionWrapper<DOResource>(this.CurrentCustomer.Documents);
                this.DocumentsVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.DocumentsVM);
            }
        }

        private void InitializeCustomerQuotesVM()
        {
            if (this._customerQuotesVM == null)
            {
                this.CustomerQuotesVM = new CustomerQuotesViewModel(this.CurrentCustomer);
                this.CustomerQuotesVM.DisplayName = "Customer Quotes";
                this.CustomerQuotesVM.CurrentViewMode = this.CurrentViewMode;
                this.ChildVMs.Add(this.CustomerQuotesVM);
            }
        }

        /// <summary>
        /// Maps the selected tab to the initializer of its child view model. Jobs, CustomerItems
        /// and DeliveryAddresses create nothing here; the delivery-address child is built by its
        /// property getter instead.
        /// </summary>
        private void SetupTabs(AddEditCustomerViewModel.CustomerSettingTabs customerSettingTab)
        {
            CustomerSettingTabs tab = customerSettingTab;
            switch (tab)
            {
                case AddEditCustomerViewModel.CustomerSettingTabs.Details:
                    this.InitializeContactDetailVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Transactions:
                    this.InitializeTransactionVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Balances:
                    this.InitializeBalancesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Outstanding:
                    this.InitializeCustomerOutstandingVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Invoices:
                    this.InitializeInvoicesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Quotes:
                    this.InitializeCustomerQuotesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.BackOrders:
                    this.InitializeBackOrderVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Jobs:
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.CustomerItems:
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.SaleHistory:
                    this.InitializeCustomerHistoryVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.DeliveryAddresses:
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.TermsPricing:
                    this.InitializeTermsPricingVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.CustomerContacts:
                    this.InitializeCustomerContactVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.EmailLinks:
                    this.InitializeEmailLinksVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Layouts:
                    this.InitializeLayoutsVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.CustomFields:
                    this.InitializeCustomFieldVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.InternalNotes:
                    this.InitializeInternalNotesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Images:
                    this.InitializeImagesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Documents:
                    this.InitializeDocumentsVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.ContractRates:
                    this.InitializeContractRatesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.Charges:
                    this.InitializePeriodicChargesVM();
                    break;
                case AddEditCustomerViewModel.CustomerSettingTabs.CustomerSalesBudget:
                    this.InitializeCustomerSalesBudgetVM();
                    break;
            }
        }

        /// <summary>
        /// Message sink that notifies the ViewModel that a lookup list needs refreshing
        /// </summary>
        /// <param name="lookupType">The lookup type that changed</param>
        [MediatorMessageSink("Common.LookupExternalsChanged")]
        private void LookupExternalsChangedMessageSink(LookupExternal lookupType)
        {
            // Handles the lookup-changed broadcast. For a handled lookup type it drops the cached
            // list so the next read fetches it again. It then writes the customer's ID as 0 and
            // back to the saved value, so the ID goes through two real changes of value. Lookup
            // types without a case are ignored.
            int id;
            switch (lookupType)
            {
                case LookupExternal.MarketingType:
                    id = this.CurrentCustomer.MarketingTypeID;
                    this.MarketingTypes = null;
                    this.CurrentCustomer.MarketingTypeID = 0;
                    this.CurrentCustomer.MarketingTypeID = id;
                    break;
                case LookupExternal.CustomerTypeV2:
                    id = this.CurrentCustomer.CustomerTypeID;
                    this.CustomerTypes = null;
                    this.CurrentCustomer.CustomerTypeID = 0;
                    this.CurrentCustomer.CustomerTypeID = id;
                    break;
                case LookupExternal.CustomerRegion:
                    id = this.CurrentCustomer.CustomerRegionID;
                    this.CustomerTypes = null;
                    this.CurrentCustomer.CustomerRegionID = 0;
                    this.CurrentCustomer.CustomerRegionID = id;
                    break;
            }
        }

        /// <summary>
        /// Values are cast straight from CurrentTabIndex by position: Details is 0, TermsPricing 11
        /// and CustomerSalesBudget 21. Inserting or reordering values changes which tab index
        /// initializes which child view model.
        /// </summary>
        public enum CustomerSettingTabs
        {
            Details,
            Transactions,
            Balances,
            Outstanding,
            Invoices,
            Quotes,
            BackOrders,
            Jobs,
            CustomerItems,
            SaleHistory,
            DeliveryAddresses,
            TermsPricing,
            CustomerContacts,
            EmailLinks,
            Layouts,
            CustomFields,
            InternalNotes,
            Images,
            Documents,
            ContractRates,
            Charges,
            CustomerSalesBudget
        }
        #endregion
    }
}
