/*
 * Backs a trade-in popup on a customer invoice. It holds one product transaction line, separate
 * product type, group and subgroup selections, and a list of trade-in sales types that loads from
 * the client lookup service on its first read. Each setter stores its value and notifies on its
 * own. Changing the type or the group does not clear or check the other selections, so keeping
 * them consistent is up to whoever sets them. The single OK command is always enabled and closes
 * the active popup with true. A failed close is checked, shown and audited instead of being
 * thrown.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Collections.ObjectModel;
using Infusion.ViewModels;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using System.Windows.Controls;
using Cinch;

namespace Infusion.ViewModels
{
    public class CustomerInvoiceTradeInViewModel : InfViewModelBase
    {
        #region Data

        // Current ProductTransactionLines
        private DOProductTransactionLine _currentProductTransactionLine;

        /// <summary>
        /// Built once and shared by every change notification for CurrentProductTransactionLine.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentProductTransactionLineEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTradeInViewModel>(x => x.CurrentProductTransactionLine);

        /// <summary>
        /// Null until SalesTypes is first read or set; the getter loads it on demand.
        /// </summary>
        private ObservableCollection<DOLookupInternal> _salesTypes;

        public static readonly PropertyChangedEventArgs _salesTypesEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTradeInViewModel>(x => x.SalesTypes);

        private DOProductType _currentProductType;

        public static readonly PropertyChangedEventArgs _currentProductTypeEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTradeInViewModel>(x => x.CurrentProductType);

        private DOProductGroup _currentProductGroup;

        public static readonly PropertyChangedEventArgs _currentProductGroupEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTradeInViewModel>(x => x.CurrentProductGroup);

        /// <summary>
        /// The field name has no "current" prefix, but the event args below are built from the
        /// CurrentProductSubGroup property, and that property name is the one bindings receive.
        /// </summary>
        private DOProductSubGroup _productSubGroup;

        public static readonly PropertyChangedEventArgs _productSubGroupEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTradeInViewModel>(x => x.CurrentProductSubGroup);

        #endregion

        #region 1. CEG

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerInvoiceTradeInViewModel"/> class.
        /// </summary>
        public CustomerInvoiceTradeInViewModel()
        {

            // Construct OK command
            OKCommand = new SimpleCommand<Object, Object>(
                x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }

        #endregion

        #region 3. Commands
        /// <summary>
        /// A constant true: OK is enabled even with no transaction line or product selections set.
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
        /// Saves nothing from the line or the selections; the only action is closing the popup with
        /// true.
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
                // Runs before the message box and compares the caught exception against
                // GlobalException; any effect it has happens before the error is shown.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // The exception is not rethrown, so after the message and the audit entry the
                // popup stays open.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AuditComponentUI);
            }
        }
        #endregion
        #region 2. Properties

        /// <summary>
        /// Setting the same line again is ignored. A new line does not reset the type, group or
        /// subgroup selections.
        /// </summary>
        public DOProductTransactionLine CurrentProductTransactionLine
        {
            get
            {
                return _currentProductTransactionLine;
            }
            set
            {
                // If value is already assigned then return
                if (_currentProductTransactionLine == value)
                    return;

                // Assign value
                _currentProductTransactionLine = value;

                // Notify interest parties
                NotifyPropertyChanged(_currentProductTransactionLineEventArgs);
            }
        }


        public ObservableCollection<DOLookupInternal> SalesTypes
        {
            get
            {
                // The lookup call runs only while the field is null: on the first read, or after
                // null has been assigned through the setter.
                if (_salesTypes == null)
                {
                    // The items are copied into a new ObservableCollection, so edits to this
                    // collection do not change what the lookup returned.
                    _salesTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.BuilderTradeInSalesType));
                }
                return _salesTypes;
            }
            // After null is assigned, the notification makes bindings read the property again, and
            // the getter then reloads the list.
            set
            {
                // If same value - exit
                if (_salesTypes == value)
                    return;

                // Assignm value
                _salesTypes = value;

                // Notify interested parties
                NotifyPropertyChanged(_salesTypesEventArgs);
            }
        }

        /// <summary>
        /// Independent of CurrentProductGroup and CurrentProductSubGroup; changing the type leaves
        /// those two as they were.
        /// </summary>
        public DOProductType CurrentProductType
        {
            get
            {
                return _currentProductType;
            }
            set
            {
                // If value is already assigned then return
                if (_currentProductType == value)
                    return;

                // Assign value
                _currentProductType = value;

                // Notify interest parties
                NotifyPropertyChanged(_currentProductTypeEventArgs);
            }
        }

        /// <summary>
        /// Like the type, the group is stored and notified on its own, with no check against the
        /// current type or subgroup.
        /// </summary>
        public DOProductGroup CurrentProductGroup
        {
            get
            {
                return _currentProductGroup;
            }
            set
            {
                // If value is already assigned then return
                if (_currentProductGroup == value)
                    return;

                // Assign value
                _currentProductGroup = value;

                // Notify interest parties
                NotifyPropertyChanged(_currentProductGroupEventArgs);
            }
        }

        /// <summary>
        /// Reads and writes the field named _productSubGroup and raises the notification built from
        /// the CurrentProductSubGroup name.
        /// </summary>
        public DOProductSubGroup CurrentProductSubGroup
        {
            get
            {
                return _productSubGroup;
            }
            set
            {
                // If value is already assigned then return
                if (_productSubGroup == value)
                    return;

                // Assign value
                _productSubGroup = value;

                // Notify interest parties
                NotifyPropertyChanged(_productSubGroupEventArgs);
            }
        }
        #endregion
    }
}
