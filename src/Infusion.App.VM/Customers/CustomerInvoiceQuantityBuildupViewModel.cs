/*
 * Keeps an editable list of quantity buildup rows, with a running total of Quantity × Units shown
 * as text. Add asks the product service for a new row and adds it to the list without saving it.
 * Delete removes the selected row from the server only when it has a positive ID, and always
 * removes it from the list. OK closes the popup and the workspace without saving anything itself.
 * Changing the selection also raises a QuantityTotal notification, so bound totals are read again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Infusion.DataObjects.Products;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerInvoiceQuantityBuildupViewModel : InfViewModelBase
    {
        public CustomerInvoiceQuantityBuildupViewModel()
        {
            // Main View Model Commands..
            DeleteCommand = new SimpleCommand<object, object>(
                    x => CanExecuteDeleteCommand,
                    x => ExecuteDeleteCommand());

            AddCommand = new SimpleCommand<object, object>(
                    x => CanExecuteAddCommand,
                    x => ExecuteAddCommand());

            OKCommand = new SimpleCommand<object, object>(
                    x => CanExecuteOKCommand,
                    x => ExecuteOKCommand());

            // Sets the title the hosting view shows for this view model.
            base.DisplayName = "Quantity Buildup";
        }


        #region CanExecuteCommands

        /// <summary>
        /// Only Delete depends on state; Add and OK report true at all times.
        /// </summary>
        bool CanExecuteDeleteCommand
        {
            get { return SelectedQuantityBuildup != null; }
        }

        bool CanExecuteAddCommand
        {
            get { return true;  }
        }

        bool CanExecuteOKCommand
        {
            get { return true; }
        }


        #endregion CanExecuteCommands


        #region Commands

        public SimpleCommand<object, object> DeleteCommand { get; private set; }

        public SimpleCommand<object, object> AddCommand { get; private set; }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        #endregion Commands

        #region CommandMethods

        void ExecuteDeleteCommand()
        {
            try
            {
                // A positive ID marks a row already stored on the server. New rows made by Add are
                // only removed from the list.
                if (SelectedQuantityBuildup.QuantityBuildupID > 0)
                {
                    CurrentClientHelper.ClientProducts.DeleteQuantityBuildup(SelectedQuantityBuildup);
                }
                // The row is removed before the selection is cleared. Clearing the selection also
                // raises the QuantityTotal notification, so the displayed total is recalculated
                // without the deleted row.
                QuantityBuildups.Remove(SelectedQuantityBuildup);
                SelectedQuantityBuildup = null;

                // Raised for the collection property itself, on top of the collection's own change
                // events.
                NotifyPropertyChanged(_quantityBuildupsEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        void ExecuteAddCommand()
        {
            try
            {
                // The row comes from the product service, but it lives only in QuantityBuildups;
                // this command does not persist it.
                DOProductQuantityBuildup qtyBuildup = CurrentClientHelper.ClientProducts.CreateQuantityBuildup();

                QuantityBuildups.Add(qtyBuildup);

                NotifyPropertyChanged(_quantityBuildupsEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        /// <summary>
        /// Closes the popup first, then the workspace. Rows edited in the list are only held in the
        /// bound objects here.
        /// </summary>
        void ExecuteOKCommand()
        {
            try
            {
                CloseActivePopUpCommand.Execute(true);
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UserInterface);
            }
        }

        #endregion CommandMethods

        #region BindableProperties

        [DataMember]
        public virtual ObservableCollection<DOProductQuantityBuildup> QuantityBuildups
        {
            // Created on first read, so the commands and the total can iterate it without a null
            // check.
            get
            {
                if (_quantityBuildups == null)
                {
                    _quantityBuildups = new ObservableCollection<DOProductQuantityBuildup>();
                }
                return _quantityBuildups;
            }
            set
            {
                if (_quantityBuildups == value)
                    return;

                _quantityBuildups = value;

                NotifyPropertyChanged(_quantityBuildupsEventArgs);
            }
        } private ObservableCollection<DOProductQuantityBuildup> _quantityBuildups = null;
        public static readonly PropertyChangedEventArgs _quantityBuildupsEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuantityBuildupViewModel>(x => x.QuantityBuildups);

        [DataMember]
        public virtual DOProductQuantityBuildup SelectedQuantityBuildup
        {
            get { return _selectedQuantityBuildup; }
            set
            {
                if (_selectedQuantityBuildup == value)
                    return;

                _selectedQuantityBuildup = value;

                NotifyPropertyChanged(_selectedQuantityBuildupEventArgs);

                // The total does not depend on which row is selected. This notification is what
                // prompts a bound total to refresh after rows change.
                NotifyPropertyChanged(_quantityTotalEventArgs);
            }
        } private DOProductQuantityBuildup _selectedQuantityBuildup = null;
        public static readonly PropertyChangedEventArgs _selectedQuantityBuildupEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuantityBuildupViewModel>(x => x.SelectedQuantityBuildup);

        [DataMember]
        public virtual string QuantityTotal
        {
            // Recomputed on every read. For example, rows (2 × 3.5) and (1 × 4) give 11, formatted
            // with N2 as "11.00" using the current culture; an empty list gives "0.00".
            get 
            {
                decimal result = 0;

                foreach (DOProductQuantityBuildup qtyBuildup in QuantityBuildups)
                {
                    result += (qtyBuildup.Quantity * qtyBuildup.Units);
                }

                _quantityTotal = string.Format("{0:N2}", result);
                return _quantityTotal; 
            }
            // A value assigned here is stored and announced, but the next read recomputes the
            // total and overwrites it.
            set
            {
                if (_quantityTotal == value)
                    return;
                
                _quantityTotal = value;
                
                NotifyPropertyChanged(_quantityTotalEventArgs);
            }
        } private string _quantityTotal = string.Empty;
        public static readonly PropertyChangedEventArgs _quantityTotalEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuantityBuildupViewModel>(x => x.QuantityTotal);

        #endregion BindableProperties

    }
}
