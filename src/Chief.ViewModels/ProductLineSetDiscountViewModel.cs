/*
 * Dialog for entering a dollar discount on a line. The caller supplies GrossValue and the user
 * enters Dollars. OK closes the dialog only when the discount does not exceed the gross value;
 * otherwise a warning keeps it open.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.BFProxy;

using Cinch;

namespace Infusion.ViewModels
{
    public class ProductLineSetDiscountViewModel : InfViewModelBase
    {
        public ProductLineSetDiscountViewModel()
        {
            OKCommand = new SimpleCommand<object, object>(x => this.CanExecuteOKCommand, x => this.ExecuteOKCommand());
        }

        /// <summary>
        /// Always enabled; the only rule on the values is checked when OK runs.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                return (true);
            }
        }
        public SimpleCommand<object, object> OKCommand { get; private set; }
        private void ExecuteOKCommand()
        {
            try
            {
                // Equal values pass: with a gross value of 50, a discount of 50 closes the dialog
                // while 60 shows the warning and returns without closing.
                if (Dollars > GrossValue)
                {
                    _messageBoxService.ShowWarning("You cannot discount more than the Gross Value.");
                    return;
                }
                // Both the workspace and the active pop-up close commands run with true, and only
                // after the check has passed.
                CloseWorkSpaceCommand.Execute(true);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex);
            }

        }

        private double _grossValue;
        /// <summary>
        /// The ceiling for Dollars; this view model only compares against it and never changes it.
        /// </summary>
        public double GrossValue
        {
            get { return _grossValue; }
            set
            {
                if (_grossValue != value)
                {
                    _grossValue = value;
                    NotifyPropertyChanged(_grossValueEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _grossValueEventArgs = InfObservableHelper.CreateArgs<ProductLineSetDiscountViewModel>(x => x.GrossValue);


        private double _dollars;
        public double Dollars
        {
            get { return _dollars; }
            set
            {
                // Doubles are compared exactly, so reassigning the same amount raises no
                // notification.
                if (_dollars != value)
                {
                    _dollars = value;
                    NotifyPropertyChanged(_dollarsEventArgs);
                }
            }
        }
        public static readonly PropertyChangedEventArgs _dollarsEventArgs = InfObservableHelper.CreateArgs<ProductLineSetDiscountViewModel>(x => x.Dollars);

    }

}
