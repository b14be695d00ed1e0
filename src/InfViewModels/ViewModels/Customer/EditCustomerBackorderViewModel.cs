/*
 * Edits one product line of a customer backorder in a popup and saves it when OK is run. The
 * caller supplies the backorder and the line through CurrentBackorder and SelectedTransactionLine.
 * ExecuteOKCommand passes both backing fields to SaveCustomerBackorderLine and then runs
 * CloseActivePopUpCommand with true. Priorities loads the selectable priority lookup values the
 * first time it is read.
 */
using Cinch;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Customers;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Infusion.ViewModels
{
    public class EditCustomerBackOrderViewModel : InfViewModelBase
    {
        #region Constructor
        public EditCustomerBackOrderViewModel()
        {
            // ///////////////////////////////////////////////////////////////////////
            //
            //  Set up the commands
            //
            // ///////////////////////////////////////////////////////////////////////

            // CanExecuteOKCommand Command
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }
        #endregion

        #region Command Methods

        private bool CanExecuteOKCommand { get { return true; } }
        public SimpleCommand<object, object> OKCommand { get; private set; }
        /// <summary>
        /// OK is always enabled, so the save is attempted with whatever backorder and line were
        /// assigned, including null if none was set. The popup closes only after the save returns.
        /// If the save throws, the error is shown and logged and the popup stays open.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                CurrentClientHelper.ClientCustomers.SaveCustomerBackorderLine(_currentBackorder, _selectedProductLine);

                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }
        #endregion

        #region Properties


        private DOCustomerBackorder _currentBackorder;
        public static readonly PropertyChangedEventArgs _currentBackorderEventArgs = InfObservableHelper.CreateArgs<EditCustomerBackOrderViewModel>(x => x.CurrentBackorder);
        public DOCustomerBackorder CurrentBackorder
        {
            get { return _currentBackorder; }
            set
            {
                if (_currentBackorder == value)
                    return;

                _currentBackorder = value;
                NotifyPropertyChanged(_currentBackorderEventArgs);
            }
        }

        /// <summary>
        /// Backs SelectedTransactionLine despite its name; the save call reads this field, not the
        /// property.
        /// </summary>
        private DOProductTransactionLine _selectedProductLine;
        public static readonly PropertyChangedEventArgs _selectedProductLineEventArgs = InfObservableHelper.CreateArgs<EditCustomerBackOrderViewModel>(x => x.SelectedTransactionLine);
        public DOProductTransactionLine SelectedTransactionLine
        {
            get { return _selectedProductLine; }
            set
            {
                if (_selectedProductLine == value)
                    return;

                _selectedProductLine = value;
                NotifyPropertyChanged(_selectedProductLineEventArgs);
            }
        }

        private ObservableCollection<DOLookupInternal> _priorites;
        public static readonly PropertyChangedEventArgs _prioritesEventArgs = InfObservableHelper.CreateArgs<EditCustomerBackOrderViewModel>(x => x.Priorities);
        [DataMember]
        public virtual ObservableCollection<DOLookupInternal> Priorities
        {
            // Loaded once, on first read, from the cached CustEditorPriority lookup, keeping only
            // entries whose Member is not zero. For example, entries with Member 0, 1 and 2 give a
            // list of 1 and 2. Assigning null through the setter makes the next read load the list
            // again.
            get
            {
                if (_priorites == null)
                    _priorites = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustEditorPriority).Where(x => x.Member != 0));
                return _priorites;
            }
            set
            {
                if (_priorites == value)
                    return;

                _priorites = value;
                NotifyPropertyChanged(_prioritesEventArgs);
            }
        }
        #endregion
    }
}
