/*
 * Backs the window shown when the licence has expired. The user can open a licence-entry dialog or
 * close the window with a false result. A mediator message named "Admin.LicenceRegistered" also
 * closes it, with a true result. On that message the class first renews the product through
 * ClientSecurity, then copies the reloaded licence into CurrentUserSession, then tells other
 * colleagues that app settings changed. The register view model exposed to the view is created
 * lazily on first read.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel For Licence Expired window
    /// </summary>
    [ExportViewModel("LicenceExpiredViewModel", true)]
    public class LicenceExpiredViewModel : InfViewModelBase
    {
        #region Fields
        /// <summary>
        /// Backing field for LicenceRegisterVM; it stays null until the getter is first read, which
        /// creates it.
        /// </summary>
        private LicenceRegisterViewModel _licenceRegister;

        /// <summary>
        /// Static and shared by every instance; the LicenceRegisterVM setter raises it when a
        /// different instance is assigned.
        /// </summary>
        public static readonly PropertyChangedEventArgs _licenceRegisterEventArgs = ObservableHelper.CreateArgs<LicenceExpiredViewModel>(x => x.LicenceRegisterVM);
        #endregion

        #region Constructor
        public LicenceExpiredViewModel()
        {
            // Both commands are always executable, because their can-execute properties return
            // true.
            RequestLicenceCommand = new SimpleCommand<object, object>(x => CanExecuteRequestLicenceCommand, ExecuteRequestLicenceCommand);
            ExitCommand = new SimpleCommand<object, object>(x => CanExecuteExitCommand, ExecuteExitCommand);

        }
        #endregion
        #region Commands

        #region RequestLicenceCommand

        private bool CanExecuteRequestLicenceCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> RequestLicenceCommand { get; private set; }

        /// <summary>
        /// Builds a LicenceEnterViewModel and shows it modally. The dialog result is not read, so
        /// this window stays open afterwards. Only the LicenceRegisteredMessageSink below closes it
        /// after a registration.
        /// </summary>
        private void ExecuteRequestLicenceCommand(object args)
        {
            // Declared outside the try so that the finally block can dispose it even when
            // ShowDialog throws. It stays null if the constructor throws, hence the null check
            // there.
            LicenceEnterViewModel licenceEnterViewModel = null;
            try
            {
                using (new WaitCursor())
                {
                    licenceEnterViewModel = new LicenceEnterViewModel();
                }
                _uiVisualizerService.ShowDialog("Common.GenericWindow", licenceEnterViewModel);
            }
            catch (Exception ex)
            {

                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
            }
            finally
            {
                if (licenceEnterViewModel != null)
                {
                    licenceEnterViewModel.Dispose();
                }
            }
        }
        #endregion

        #region ExitCommand

        private bool CanExecuteExitCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the ExitCommand command.
        /// </summary>
        /// <value>The ExitCommand.</value>
        public SimpleCommand<Object, Object> ExitCommand { get; private set; }

        private void ExecuteExitCommand(object args)
        {
            try
            {
                // Closes the popup with false; the registration sink closes it with true, so the
                // caller can tell the two outcomes apart.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("ExitCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
            }
        }
        #endregion
        #endregion
        #region Properties

        /// <summary>
        /// ViewModel for LicenceRegisterView
        /// </summary>
        public virtual LicenceRegisterViewModel LicenceRegisterVM
        {
            get
            {
                // The first read creates the instance silently, without a change notification;
                // only the setter raises one.
                if (_licenceRegister == null)
                    _licenceRegister = new LicenceRegisterViewModel();
                return _licenceRegister;
            }
            set
            {
                // Assigning the instance already held does nothing, so bindings get no redundant
                // notification.
                if (_licenceRegister == value) return;
                _licenceRegister = value;
                NotifyPropertyChanged(_licenceRegisterEventArgs);
            }
        }
        #endregion
        #region Message Sinks
        /// <summary>
        /// When licence registered close licence expired window.
        /// </summary>
        /// <param name="dummy">Not used.</param>
        [MediatorMessageSink("Admin.LicenceRegistered")]
        private void LicenceRegisteredMessageSink(bool dummy)
        {
            // Renewal must run before GetLicence so that the reloaded licence reflects it. A null
            // result leaves the session's previous licence in place, but the settings broadcast
            // and the close with true still happen.
            CurrentClientHelper.ClientSecurity.RenewProduct();
            var renewedLicence = CurrentClientHelper.ClientSecurity.GetLicence();
            if (renewedLicence != null)
            {
                CurrentUserSession.Licence = renewedLicence;
            }
            Mediator.Instance.NotifyColleagues("Admin.AppSettingsChangedMessage", true);
            CloseActivePopUpCommand.Execute(true);
        }
        #endregion
    }
}
