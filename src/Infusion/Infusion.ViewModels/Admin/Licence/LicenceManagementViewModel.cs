/*
 * Backs the "Licensing" screen, which shows the current licence together with the application and
 * service versions. The constructor sets up three commands and formats both version strings; the
 * service version comes from a ClientAdmin call. Refresh renews and reloads the licence inside a
 * progress window. Register runs a registration dialog, and Request runs a licence-entry dialog;
 * each one reloads CurrentLicence on success. Register and Request are disabled when the current
 * database has either of two fixed names. Every command's errors go through ExceptionHelper, are
 * logged under EventCategory.DAL, and are shown in a message box.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel For Licence management window
    /// </summary>
    [ExportViewModel("LicenceManagementViewModel", true)]
    public class LicenceManagementViewModel : InfValidatingViewModelBase
    {
        #region Fields
        /// <summary>
        /// Holds the registration dialog's view model; each ExecuteLicenceRegisterCommand run
        /// replaces it with a new instance.
        /// </summary>
        private LicenceRegisterViewModel _licenceRegisterViewModel;

        public static readonly PropertyChangedEventArgs _currentLicenceChangeArgs = ObservableHelper.CreateArgs<LicenceManagementViewModel>(x => x.CurrentLicence);
        /// <summary>
        /// Starts null: the constructor does not load a licence, and nothing in this class sets it
        /// until a command succeeds.
        /// </summary>
        private DOLicence _currentLicence;
        private string _applicationVersion;
        public static readonly PropertyChangedEventArgs _applicationVersionEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ApplicationVersion);

        private string _serviceVersion;

        public static readonly PropertyChangedEventArgs _serviceVersionEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ServiceVersion);
        #endregion

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public LicenceManagementViewModel()
        {
            IsFloat = true;
            // Refresh and Register discard the command parameter, while Request receives it.
            LicenceRefreshCommand = new SimpleCommand<object, object>(x => CanExecuteLicenceRefreshCommand, x => ExecuteLicenceRefreshCommand());
            LicenceRegisterCommand = new SimpleCommand<object, object>(x => CanExecuteLicenceRegisterCommand, x => ExecuteLicenceRegisterCommand());
            RequestLicenceCommand = new SimpleCommand<object, object>(x => CanExecuteRequestLicenceCommand, ExecuteRequestLicenceCommand);
            DisplayName = "Licensing";
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            ApplicationVersion = String.Format("{0}.{1} (Build {2})", version.Major, version.Minor, version.Build.ToString().PadLeft(3, '0'));
            // This service call runs in the constructor and is not caught there. A failure would
            // therefore surface from construction itself.
            var serviceVersion = CurrentClientHelper.ClientAdmin.GetServiceVersion();
            ServiceVersion = String.Format("{0}.{1} (Build {2})", serviceVersion.Major, serviceVersion.Minor, serviceVersion.Build.ToString().PadLeft(3, '0'));
        }

        #endregion
        #region Properties

        public DOLicence CurrentLicence
        {
            get { return _currentLicence; }
            set
            {
                // There is no equality check, so even assigning the same licence raises a
                // notification and bindings re-read it.
                _currentLicence = value;
                NotifyPropertyChanged(_currentLicenceChangeArgs);
            }
        }

        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            set
            {
                if (_applicationVersion == value) return;
                _applicationVersion = value;
                NotifyPropertyChanged(_applicationVersionEventArgs);
            }
        }

        public string ServiceVersion
        {
            get { return _serviceVersion; }
            set
            {
                if (_serviceVersion == value) return;
                _serviceVersion = value;
                NotifyPropertyChanged(_serviceVersionEventArgs);
            }

        }
        #endregion
        #region Commands

        #region LicenceRefreshCommand

        /// <summary>
        /// Gets the LicenceRefreshCommand command.
        /// </summary>
        /// <value>The LicenceRefreshCommand.</value>
        public SimpleCommand<Object, Object> LicenceRefreshCommand { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <value><c>true</c> if this instance [can execute LicenceRefreshCommand]; otherwise, <c>false</c>.</value>
        private bool CanExecuteLicenceRefreshCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Runs the renewal as a job inside a progress window shown as a dialog.
        /// </summary>
        private void ExecuteLicenceRefreshCommand()
        {
            try
            {
                // The status text is split over two lines by Environment.NewLine, and the bar is
                // indeterminate because the job reports no progress.
                var context = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                context.UpdateIndeterminate(true);
                context.UpdateStatus(String.Format("Refreshing Licence{0}Please wait ...", Environment.NewLine));
                context.StartJob(() =>
                                 {
                                     CurrentClientHelper.ClientSecurity.RenewProduct();
                                     var licence = CurrentClientHelper.ClientSecurity.GetLicence();
                                     // A null licence leaves CurrentLicence unchanged and shows no
                                     // success message.
                                     if (licence != null)
                                     {
                                         CurrentLicence = licence;
                                         _messageBoxService.ShowInformation("Licence refreshed successfully.");
                                     }
                                     
                                 },
                                 true);
                context.ShowDialog();

                // Errors raised inside the job are kept on the context. Rethrowing them here sends
                // them through the same catch as errors raised directly.
                if(context.Error!=null)
                    throw context.Error;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region LicenceRegisterCommand

        /// <summary>
        /// Gets the LicenceRegisterCommand command.
        /// </summary>
        /// <value>The LicenceRegisterCommand.</value>
        public SimpleCommand<Object, Object> LicenceRegisterCommand { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <value><c>true</c> if this instance [can execute LicenceRegisterCommand]; otherwise, <c>false</c>.</value>
        private bool CanExecuteLicenceRegisterCommand
        {
            get
            {
                // Queries the database name twice per evaluation. The command is unavailable when
                // the name equals either fixed value, and available for any other name.
                return (CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName() != "Data0000" && CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName() != "InfusionCompany0000");
            }
        }

        private void ExecuteLicenceRegisterCommand()
        {
            try
            {
                // A fresh instance is built and put into edit mode before the dialog shows, so
                // each run starts from a clean state.
                _licenceRegisterViewModel = new LicenceRegisterViewModel();
                _licenceRegisterViewModel.BeginEdit();
                _licenceRegisterViewModel.DisplayName = "Register Product";
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", _licenceRegisterViewModel);

                // On a true result the order is: close this popup, reload the licence, then report
                // success. A null reload keeps the previous CurrentLicence but still shows the
                // success message.
                if (result.HasValue && result.Value)
                {
                    CloseActivePopUpCommand.Execute(true);

                    var renewedLicence = CurrentClientHelper.ClientSecurity.GetLicence();
                    if (renewedLicence != null)
                    {
                        CurrentLicence = renewedLicence;
                    }

                    _messageBoxService.ShowInformation("Infusion registered successfully.");
                }
                //Close the Active work space
                _licenceRegisterViewModel.CloseWorkSpaceCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Matches the other handlers: the exception is checked, logged, then shown.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region RequestLicenceCommand

        /// <summary>
        /// 
        /// </summary>
        /// <value><c>true</c> if this instance can execute request licence command; otherwise, <c>false</c>.</value>
        private bool CanExecuteRequestLicenceCommand
        {
            get
            {
                // Same database-name condition as CanExecuteLicenceRegisterCommand, so Request and
                // Register are enabled and disabled together.
                return (CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName() != "Data0000" && CurrentClientHelper.ClientAdmin.GetCurrentDatabaseName() != "InfusionCompany0000");
            }
        }

        /// <summary>
        /// Gets the RequestLicenceCommand command.
        /// </summary>
        /// <value>The RequestLicenceCommand.</value>
        public SimpleCommand<Object, Object> RequestLicenceCommand { get; private set; }

        /// <summary>
        /// Shows the licence-entry dialog and reloads the licence only when it returns true.
        /// </summary>
        private void ExecuteRequestLicenceCommand(object args)
        {
            // Declared outside the try so that the finally block can dispose it even if the dialog
            // throws; it stays null if construction fails.
            LicenceEnterViewModel licenceEnterViewModel = null;
            try
            {
                // show the Dialog, and if result true reload the licence
                using (new WaitCursor())
                {
                    // The wait cursor's scope covers the whole modal dialog, not just the
                    // construction. It stays in place until the dialog closes and the licence has
                    // been reloaded.
                    licenceEnterViewModel = new LicenceEnterViewModel();
                    var res = _uiVisualizerService.ShowDialog("Common.GenericWindow", licenceEnterViewModel);
                    if (res.HasValue && res.Value)
                    {
                        // Unlike the refresh and register paths, this assigns even a null result,
                        // which would clear CurrentLicence.
                        CurrentLicence = CurrentClientHelper.ClientSecurity.GetLicence();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
            }
            finally
            {
                // Disposed whether the dialog succeeded, was cancelled or threw.
                if (licenceEnterViewModel != null)
                {
                    licenceEnterViewModel.Dispose();
                }

            }

        }
        #endregion
        #endregion
    }
}
