/*
 * Collects a percentage and a choice between all GL accounts or not in a popup. On the add
 * command, it encodes both into one string and sends it through the Cinch mediator under the
 * "Financial.AddPercentageResult" key, then closes itself. Nothing is saved here; whichever view
 * model registered for that key handles the string.
 */
using System;
using System.ComponentModel.Composition;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFProxy;
using Infusion.BFClient;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using System.ComponentModel;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Financial Budget Add Percentage Dialog View Model
    /// </summary>
    [ExportViewModel("FinBudgetAddPercentageViewModel", true)]
    public class FinBudgetAddPercentageViewModel : InfValidatingViewModelBase
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public FinBudgetAddPercentageViewModel()
        {
            DisplayName = "Add Percentage";
            IsFloat = true;

            //Initialise commands
            AddPercentageCommand = new SimpleCommand<object, object>(x => CanExecuteAddPercentageCommand, x => ExecuteAddPercentageCommand());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Percentage
        /// </summary>
        public double Percentage
        {
            // The value is held as a fraction. The command multiplies it by 100 before encoding,
            // so 0.25 becomes 25.
            get { return _percentage; }
            set
            {
                if (_percentage == value)
                    return;

                _percentage = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_percentageEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _percentageEventArgs = ObservableHelper.CreateArgs<FinBudgetAddPercentageViewModel>(x => x.Percentage);
        private double _percentage;

        /// <summary>
        /// IsAllGLAccounts
        /// </summary>
        public bool IsAllGLAccounts
        {
            get { return _isAllGLAccounts; }
            set
            {
                if (_isAllGLAccounts == value)
                    return;

                _isAllGLAccounts = value;

                // Update bindings, no broadcast
                NotifyPropertyChanged(_isAllGLAccountsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _isAllGLAccountsEventArgs = ObservableHelper.CreateArgs<FinBudgetAddPercentageViewModel>(x => x.IsAllGLAccounts);
        private bool _isAllGLAccounts;

        #endregion

        #region SimpleCommands And Methods

        #region AddPercentageCommand
        private bool CanExecuteAddPercentageCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> AddPercentageCommand { get; private set; }
        private void ExecuteAddPercentageCommand()
        {
            try
            {
                string variation = string.Empty;

                // The prefix is "A" when IsAllGLAccounts is true and "S" otherwise, followed by
                // Percentage times 100 as text. For example, 0.25 with IsAllGLAccounts false gives
                // "S25", and 0.125 gives "S12.5" using the current culture's decimal separator.
                variation = IsAllGLAccounts ? "A" : "S";
                variation += (Percentage * 100).ToString();

                // The string goes to the handlers registered for this message key. The popup
                // closes only if sending does not throw.
                Mediator.Instance.NotifyColleagues("Financial.AddPercentageResult", variation);

                CloseActivePopUpCommand.Execute(true);
            }
            catch(Exception ex)
            {
                // On failure the popup stays open, and the error is shown and logged under the
                // budget builder category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("AddPercentageCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.BudgetBuilder);
            }
        }
        #endregion

        #endregion

    }
}
