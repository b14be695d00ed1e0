// Own code: MainWindowViewModel names this view model ("Admin.SystemSetupMessage") and no first-commit file holds it.
using System;
using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.MainVMs.System.ChildVMs;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The company's system settings (CurrentApplicationSettingContext), edited in the generic window: its tabs are the
    /// lockout dates and the e-mail settings, each made when first chosen, as FinSetup and CustomerSetup hold theirs.
    /// </summary>
    public class SystemSetupViewModel : InfViewModelBase
    {
        /// <summary>
        /// The two tabs of the window. Choosing one through SystemSetupTab creates that tab's view
        /// model if it is still null, so a tab never opened keeps a null view model.
        /// </summary>
        public enum SystemSetupTabs
        {
            LockoutDates,
            MailSettings
        }

        /// <summary>
        /// Save can always run. The first tab is set through the property, not the field, so the
        /// lockout dates view model exists before the window shows, while the mail settings view
        /// model waits until its tab is first chosen.
        /// </summary>
        public SystemSetupViewModel()
        {
            DisplayName = "System Setup";
            SaveCommand = new SimpleCommand<object, object>(x => true, x => ExecuteSaveCommand());
            SystemSetupTab = SystemSetupTabs.LockoutDates;
        }

        private SystemLockoutDatesViewModel _systemLockoutDatesVM;
        /// <summary>
        /// Static args are built once for the type and reused on every change notification by all
        /// instances.
        /// </summary>
        public static readonly PropertyChangedEventArgs _systemLockoutDatesVMEventArgs = ObservableHelper.CreateArgs<SystemSetupViewModel>(x => x.SystemLockoutDatesVM);

        public SystemLockoutDatesViewModel SystemLockoutDatesVM
        {
            get { return _systemLockoutDatesVM; }
            set
            {
                // Assigning the same instance returns without raising PropertyChanged.
                if (_systemLockoutDatesVM == value) return;
                _systemLockoutDatesVM = value;
                NotifyPropertyChanged(_systemLockoutDatesVMEventArgs);
            }
        }

        private SystemMailSettingsViewModel _systemMailSettingsVM;
        public static readonly PropertyChangedEventArgs _systemMailSettingsVMEventArgs = ObservableHelper.CreateArgs<SystemSetupViewModel>(x => x.SystemMailSettingsVM);

        public SystemMailSettingsViewModel SystemMailSettingsVM
        {
            get { return _systemMailSettingsVM; }
            set
            {
                if (_systemMailSettingsVM == value) return;
                _systemMailSettingsVM = value;
                NotifyPropertyChanged(_systemMailSettingsVMEventArgs);
            }
        }

        private SystemSetupTabs _systemSetupTab;
        public static readonly PropertyChangedEventArgs _systemSetupTabEventArgs = ObservableHelper.CreateArgs<SystemSetupViewModel>(x => (object)x.SystemSetupTab);

        /// <summary>The tab shown; its view model is made the first time it is chosen.</summary>
        public SystemSetupTabs SystemSetupTab
        {
            get { return _systemSetupTab; }
            set
            {
                // The tab is stored and notified even when it equals the current one. Returning to
                // a tab reuses the view model made earlier, since each is made only while null.
                _systemSetupTab = value;
                switch (_systemSetupTab)
                {
                    case SystemSetupTabs.LockoutDates:
                        if (SystemLockoutDatesVM == null)
                            SystemLockoutDatesVM = new SystemLockoutDatesViewModel();
                        break;
                    case SystemSetupTabs.MailSettings:
                        if (SystemMailSettingsVM == null)
                            SystemMailSettingsVM = new SystemMailSettingsViewModel();
                        break;
                }
                // Notification comes after the switch, so a view bound to the tab finds its view
                // model already set.
                NotifyPropertyChanged(_systemSetupTabEventArgs);
            }
        }

        /// <summary>Saves the settings the tabs changed and closes the window.</summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }

        /// <summary>
        /// Both tabs edit the shared CurrentApplicationSettingContext, so one save sends all their
        /// changes. The Admin.AppSettingsChangedMessage and the close with result true follow only
        /// when the save returns without throwing.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
                Mediator.Instance.NotifyColleagues<bool>("Admin.AppSettingsChangedMessage", true);
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // On failure the window stays open: the exception goes to CheckExceptionType with
                // GlobalException, is logged under ApplicationExceptions and its message is shown.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationExceptions);
                _messageBoxService.ShowError(ex.Message);
            }
        }
    }
}
