/*
 * View model for a popup that posts one imported bank statement transaction. It holds the
 * transaction, the chosen GL account, how the transaction is assigned and an autopay flag, and
 * raises change notifications through event args cached in static fields. The constructor starts
 * the assignment type at GLAccount, so IsGLAccount is true from the outset. The OK command only
 * closes the popup; the chosen values stay on this instance. A failure while closing is shown to
 * the user and logged to the client audit.
 */
using System;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so one popup's choices never carry
    /// over to the next.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CbImportCodeToViewModel : InfViewModelBase
    {
        private DOFinBankStatementImport _currentTran;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentTranEventArgs =
                 ObservableHelper.CreateArgs<CbImportCodeToViewModel>(x => x.CurrentTran);

        private DOFinAccountGL _selectedGLAccount;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedGLAccountEventArgs =
                 ObservableHelper.CreateArgs<CbImportCodeToViewModel>(x => x.SelectedGLAccount);

        private CashbookImportAssignToType _processAssignToType;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _processAssignToTypeEventArgs =
                 ObservableHelper.CreateArgs<CbImportCodeToViewModel>(x => x.ProcessAssignToType);

        /// <summary>
        /// IsGLAccount has no backing field; its args are raised from the ProcessAssignToType
        /// setter instead.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _isGLAccountEventArgs =
                 ObservableHelper.CreateArgs<CbImportCodeToViewModel>(x => x.IsGLAccount);

        private bool _useAutopay;

        public static readonly System.ComponentModel.PropertyChangedEventArgs _useAutopayEventArgs =
                 ObservableHelper.CreateArgs<CbImportCodeToViewModel>(x => x.UseAutopay);

        public CbImportCodeToViewModel()
        {
            // The can-execute check always returns true, so OK is never disabled, even with no GL
            // account selected.
            this.OKCommand = new SimpleCommand<object, object>(x => this.CanExecuteOKCommand, x => this.ExecuteOKCommand());

            // Going through the property rather than the field also raises the IsGLAccount
            // notification.
            this.ProcessAssignToType = CashbookImportAssignToType.GLAccount;

            base.DisplayName = "Post Bank Transaction";
        }


        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                // Closing the popup is the command's only action.
                this.CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The exception goes to CheckExceptionType against GlobalException before the
                // message and audit log below.
                Infusion.CommonUtilities.Helpers.ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CriticalEvent);
            }
        }


        public DOFinBankStatementImport CurrentTran
        {
            get { return _currentTran; }
            set
            {
                // Setting the same value again raises no notification.
                if (_currentTran != value)
                {
                    _currentTran = value;
                    base.NotifyPropertyChanged(_currentTranEventArgs);
                }
            }
        }

        public DOFinAccountGL SelectedGLAccount
        {
            get { return _selectedGLAccount; }
            set
            {
                if (_selectedGLAccount != value)
                {
                    _selectedGLAccount = value;
                    base.NotifyPropertyChanged(_selectedGLAccountEventArgs);
                }
            }
        }

        public CashbookImportAssignToType ProcessAssignToType
        {
            get { return _processAssignToType; }
            set
            {
                if (_processAssignToType != value)
                {
                    _processAssignToType = value;
                    base.NotifyPropertyChanged(_processAssignToTypeEventArgs);
                    // IsGLAccount is derived from this value, so bound views must be told that it
                    // changed as well.
                    base.NotifyPropertyChanged(_isGLAccountEventArgs);
                }
            }
        }

        public bool IsGLAccount
        {
            // Only GLAccount gives true; every other assignment type gives false.
            get { return this.ProcessAssignToType == CashbookImportAssignToType.GLAccount; }
        }

        public bool UseAutopay
        {
            get { return _useAutopay; }
            set
            {
                if (_useAutopay != value)
                {
                    _useAutopay = value;
                    base.NotifyPropertyChanged(_useAutopayEventArgs);
                }
            }
        }
    }
}
