/*
 * Backs a small popup where the user enters an amount to split off a bank statement line.
 * SplitAmount is a validating double wrapper with two rules: the amount must be above zero and
 * below the selected line's Credit plus Debit. The constructor caches the wrapper properties found
 * on the instance, and the IsValid override checks them. IsValid gates SaveCommand. Saving only
 * closes the popup with a true result, so SplitAmount and PayeeReference still hold the entered
 * values afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// CbSplitStatementLineViewModel UI Logic
    /// </summary>
    public class CbSplitStatementLineViewModel : InfValidatingViewModelBase
    {
        /// <summary>
        /// Wrapper properties of this instance, collected once in the constructor and checked on
        /// every IsValid read.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        
        /// <summary>
        /// These rules live in static fields, and each constructor call assigns new rule objects to
        /// them before adding them to its own SplitAmount.
        /// </summary>
        private static SimpleRule _splitAmountGreaterThanRule;
        private static SimpleRule _splitAmountLessThanRule;

        #region Data

        /// <summary>
        /// The line being split; its Credit plus Debit sets the upper bound that SplitAmount must
        /// stay under.
        /// </summary>
        private DOFinBankStatementTran _selectedStatementLine;
        public static readonly PropertyChangedEventArgs _selectedStatementLineEventArgs =
            ObservableHelper.CreateArgs<CbBankRecViewModel>(x => x.SelectedStatementLine);
        private static readonly PropertyChangedEventArgs _splitAmountChangeArgs =
            ObservableHelper.CreateArgs<CbSplitStatementLineViewModel>(x => x.SplitAmount);

        #endregion

       
        #region Fields

        private DataWrapper<double> _splitAmount;
        public static readonly PropertyChangedEventArgs _payeeReferenceEventArgs =
           ObservableHelper.CreateArgs<CbSplitStatementLineViewModel>(x => x.PayeeReference);

        private string _payeeReference = String.Empty;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CbSplitStatementLineViewModel()
        {
            SaveCommand = new SimpleCommand<object, object>(
                                    x => CanExecuteSaveCommand, x => ExecuteSaveCommand());
            // The wrapper must exist before rules can be attached to it. It raises change
            // notification with the same args as the SplitAmount property.
            SplitAmount = new DataWrapper<double>(this, _splitAmountChangeArgs);

            // A Cinch SimpleRule counts as broken when its delegate returns true, so this rule
            // fails for any value at or below zero, such as 0 or -5.
            _splitAmountGreaterThanRule = new SimpleRule("DataValue", "Split Amount must be greater than 0.",
                                    domainObject => { DataWrapper<double> pe = (DataWrapper<double>)domainObject; return !(pe.DataValue > 0); });
            SplitAmount.AddRule(_splitAmountGreaterThanRule);

            // Fails once the amount reaches the line's Credit plus Debit: with Credit 100 and
            // Debit 0, 99.99 passes and 100 fails. It reads SelectedStatementLine, so a line must
            // be assigned before validation runs.
            _splitAmountLessThanRule = new SimpleRule("DataValue", "Split Amount must be less than original statement line value.",
                                    domainObject => { DataWrapper<double> pe = (DataWrapper<double>)domainObject; return !(pe.DataValue < (SelectedStatementLine.Credit + SelectedStatementLine.Debit)); });
            SplitAmount.AddRule(_splitAmountLessThanRule);

            // Collected after SplitAmount is assigned, so the cached list holds the wrapper that
            // carries both rules.
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<CbSplitStatementLineViewModel>(this);

            this.IsFloat = true;

            this.DisplayName = "Split";
        }
        static CbSplitStatementLineViewModel() { }

        #endregion

        #region Properties

        /// <summary>
        /// Editing bank statement line
        /// </summary>
        public DOFinBankStatementTran SelectedStatementLine
        {
            get
            {
                return _selectedStatementLine;
            }
            set
            {
                if (_selectedStatementLine == value) return;
                _selectedStatementLine = value;
                this.NotifyPropertyChanged(_selectedStatementLineEventArgs);
            }
        }

      

        /// <summary>
        /// Split amount DataWrapper that the UI is bound to
        /// </summary>
        public DataWrapper<double> SplitAmount
        {
            get
            {
                return _splitAmount;
            }
            private set
            {
                if (_splitAmount == value)
                    return;
                _splitAmount = value;
                this.NotifyPropertyChanged(_splitAmountChangeArgs);
            }
        }
        /// <summary>
        /// PayeeReference
        /// </summary>
        public String PayeeReference
        {
            get { return _payeeReference; }
            set
            {
                if (_payeeReference == value)
                    return;

                _payeeReference = value;
                this.NotifyPropertyChanged(_payeeReferenceEventArgs);
                
            }
        }   

        #endregion

        #region Commands
        /// <summary>
        /// Save Command definition
        /// </summary>
        public SimpleCommand<Object, Object> SaveCommand { get; private set; }
     
        /// <summary>
        /// Tester for the save command
        /// </summary>
        private bool CanExecuteSaveCommand
        {
            // Save is allowed only while the base checks and every cached wrapper rule pass, as
            // combined by the IsValid override.
            get
            {
                return this.IsValid;
            }
        }

        /// <summary>
        /// Execute the save command
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // Closing with true is the whole save; the entered values stay on this instance.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // A failure is first passed to CheckExceptionType, then its message is shown to
                // the user and it is logged as a UI exception.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UIException);
            }
        }

        #endregion

        #region Derived methods

        /// <summary>
        /// Overrides IsValid to also check the cached data wrappers
        /// </summary>
        public override bool IsValid { get { return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers); } }
        #endregion

    }
}
