/*
 * Asks the user to confirm a bulk cost update and, on a Yes, runs the inherited
 * CloseActivePopUpCommand with true; it changes no costs or prices itself. ApplyMarkup, Markup,
 * UpdateSellPrices and KeepMargin hold the chosen options and raise change notices for binding.
 * ApplyMarkup decides which confirmation is shown and also sets OKButtonText. UpdateSellPrices and
 * KeepMargin only matter when ApplyMarkup is false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Customers;


namespace Infusion.ViewModels
{
    public class CustomerUpdateCostsViewModel : InfViewModelBase
    {
        #region Constructor
        public CustomerUpdateCostsViewModel()
        {
            // ///////////////////////////////////////////////////////////////////////
            //
            //  Set up the commands
            //
            // ///////////////////////////////////////////////////////////////////////

            // OK Command
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }
        #endregion

        #region Command Methods

        private bool CanExecuteOKCommand { get { return true; } }
        public SimpleCommand<object, object> OKCommand { get; private set; }
        /// <summary>
        /// Picks one of four prompts by testing the flags in order: ApplyMarkup first, then
        /// UpdateSellPrices, then KeepMargin. For example, ApplyMarkup false, UpdateSellPrices true
        /// and KeepMargin false give the "costs and selling price" prompt without the margin
        /// clause. A No answer leaves the popup open and does nothing else.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                if (ApplyMarkup)
                {
                    // Markup is shown rounded to two places with Math.Round's default
                    // round-half-to-even rule on decimal, so 12.345 shows as 12.34 and 15.678 as
                    // 15.68. Only the prompt text is rounded; the Markup property keeps its full
                    // value.
                    if (_messageBoxService.ShowYesNo(String.Format("Are you sure you wish to reprice ALL items (including any Buildups) to Average Cost + {0}%", Math.Round(Markup, 2).ToString()), CustomDialogIcons.Question) == CustomDialogResults.Yes)
                        CloseActivePopUpCommand.Execute(true);
                }
                else
                {
                    if (UpdateSellPrices)
                    {
                        if (KeepMargin)
                        {
                            if (_messageBoxService.ShowYesNo("Are you sure you wish to update costs and selling price on ALL items, keeping the margin constant?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                                CloseActivePopUpCommand.Execute(true);
                        }
                        else
                        {
                            if (_messageBoxService.ShowYesNo("Are you sure you wish to update costs and selling price on ALL items?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                                CloseActivePopUpCommand.Execute(true);
                        }
                    }
                    else
                    {
                        if (_messageBoxService.ShowYesNo("Are you sure you wish to update costs ALL items?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                            CloseActivePopUpCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // This check runs before the message and the audit log. If it throws, neither of
                // the next two steps happens and the exception leaves the command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }
        #endregion

        #region Properties


        /// <summary>
        /// Defaults to true so the dialog opens in markup mode. This default must match the "Apply"
        /// default of _oKButtonText, because the setter only changes the button text on an actual
        /// change.
        /// </summary>
        private bool _applyMarkup = true;
        public static readonly PropertyChangedEventArgs _applyMarkupEventArgs = InfObservableHelper.CreateArgs<CustomerUpdateCostsViewModel>(x => x.ApplyMarkup);
        public bool ApplyMarkup
        {
            get { return _applyMarkup; }
            set
            {
                // Assigning the current value returns early, so no change notice is raised; the
                // other setters in this class follow the same pattern.
                if (_applyMarkup == value)
                    return;

                _applyMarkup = value;

                // The button text is changed before ApplyMarkup's own change notice, so
                // OKButtonText listeners see the new label first.
                OKButtonText = _applyMarkup ? "Apply" : "Update";
                                
                NotifyPropertyChanged(_applyMarkupEventArgs);
            }
        }

        private string _oKButtonText = "Apply";
        public static readonly PropertyChangedEventArgs _OKButtonTextEventArgs = InfObservableHelper.CreateArgs<CustomerUpdateCostsViewModel>(x => x.OKButtonText);
        public string OKButtonText
        {
            get { return _oKButtonText; }
            set
            {
                if (_oKButtonText == value)
                    return;

                _oKButtonText = value;

                NotifyPropertyChanged(_OKButtonTextEventArgs);
            }
        }

        /// <summary>
        /// The markup percentage. ExecuteOKCommand reads it only when ApplyMarkup is true. No range
        /// is enforced here, so zero or negative values reach the prompt as entered.
        /// </summary>
        private decimal _markup;
        public static readonly PropertyChangedEventArgs _markupEventArgs = InfObservableHelper.CreateArgs<CustomerUpdateCostsViewModel>(x => x.Markup);
        public decimal Markup
        {
            get { return _markup; }
            set
            {
                if (_markup == value)
                    return;

                _markup = value;
                NotifyPropertyChanged(_markupEventArgs);
            }
        }

        private bool _updateSellPrices;
        public static readonly PropertyChangedEventArgs _updateSellPricesEventArgs = InfObservableHelper.CreateArgs<CustomerUpdateCostsViewModel>(x => x.UpdateSellPrices);
        public bool UpdateSellPrices
        {
            get { return _updateSellPrices; }
            set
            {
                if (_updateSellPrices == value)
                    return;

                _updateSellPrices = value;
                NotifyPropertyChanged(_updateSellPricesEventArgs);
            }
        }

        /// <summary>
        /// Defaults to true, but is only consulted when ApplyMarkup is false and UpdateSellPrices
        /// is true.
        /// </summary>
        private bool _keepMargin = true;
        public static readonly PropertyChangedEventArgs _keepMarginEventArgs = InfObservableHelper.CreateArgs<CustomerUpdateCostsViewModel>(x => x.KeepMargin);
        public bool KeepMargin
        {
            get { return _keepMargin; }
            set
            {
                if (_keepMargin == value)
                    return;

                _keepMargin = value;
                NotifyPropertyChanged(_keepMarginEventArgs);
            }
        }

        #endregion
    


    }
}
