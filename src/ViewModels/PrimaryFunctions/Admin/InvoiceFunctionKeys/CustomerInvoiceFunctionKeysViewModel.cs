/*
 * A view model whose only command, OK, closes the active pop-up and then the workspace. Any
 * exception is routed to an error message and the audit log.
 */
using System;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;

namespace Infusion.ViewModels
{
    public class CustomerInvoiceFunctionKeysViewModel : InfViewModelBase
    {
        #region Constructors
        public CustomerInvoiceFunctionKeysViewModel()
        {
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }
        #endregion

        #region OK Command

        private bool CanExecuteOKCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                // The pop-up is closed before the workspace. If the first call throws, the second
                // is skipped and the error is shown and logged instead.
                CloseActivePopUpCommand.Execute(true);
                CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.PrimaryFunction);
            }
        }
        #endregion OK Command
    }
}
