/*
 * Backs the window shown during the licence grace period. The licence is fetched lazily from
 * ClientSecurity. UnavailableDays, DaysLeft and IsReadOnlyMode are recomputed from it on every
 * read, so they never go stale; their setters only raise change notifications. Continue closes the
 * popup with a true result. RegisterFile reads a key from a user-chosen file and shows the licence
 * agreement. If the agreement is accepted, it registers the product with the licence's
 * registration code and then closes the popup.
 */
using System;
using System.ComponentModel;
using System.IO;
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
    /// ViewModel For Licence Grace Period window
    /// </summary>
    [ExportViewModel("LicenceGracePeriodViewModel", true)]
    public class LicenceGracePeriodViewModel : InfViewModelBase
    {
        #region Fields
        /// <summary>
        /// Cached licence; it stays null until the Licence getter loads it.
        /// </summary>
        private DOLicence _licence;

        /// <summary>
        /// Change arguments for the four bound properties, created once per type.
        /// </summary>
        public static readonly PropertyChangedEventArgs _licenceEventArgs = ObservableHelper.CreateArgs<LicenceGracePeriodViewModel>(x => x.Licence);
        public static readonly PropertyChangedEventArgs _unavailableDaysEventArgs = ObservableHelper.CreateArgs<LicenceGracePeriodViewModel>(x => x.UnavailableDays);
        public static readonly PropertyChangedEventArgs _daysLeftEventArgs = ObservableHelper.CreateArgs<LicenceGracePeriodViewModel>(x => x.DaysLeft);
        public static readonly PropertyChangedEventArgs _isReadOnlyModeEventArgs = ObservableHelper.CreateArgs<LicenceGracePeriodViewModel>(x => x.IsReadOnlyMode);
        #endregion

        #region Constructor
        public LicenceGracePeriodViewModel()
        {
            ContinueCommand = new SimpleCommand<object, object>(x => CanExecuteContinueCommand, ExecuteContinueCommand);
            RegisterFileCommand = new SimpleCommand<object, object>(x => CanExecuteRegisterFileCommand, ExecuteRegisterFileCommand);
        }
        #endregion
        #region Commands

        #region ContinueCommand

        private bool CanExecuteContinueCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> ContinueCommand { get; private set; }

        private void ExecuteContinueCommand(object args)
        {
            try
            {
                // Closes with true, so the caller proceeds past the grace-period window.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
            }
        }
        #endregion

        #region RegisterFileCommand

        private bool CanExecuteRegisterFileCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> RegisterFileCommand { get; private set; }

        private void ExecuteRegisterFileCommand(object args)
        {
            try
            {
                // The dialog returns a nullable bool. Only an explicit true continues; a cancel or
                // a null result does nothing.
                var result = _openFileService.ShowDialog(null);
                if (result.HasValue && result.Value)
                {
                    // The whole file content becomes the key text. A read failure is handled by
                    // the catch below, like any other error.
                    var licenseKey = File.ReadAllText(_openFileService.FileName);
                    var agreement = new LicenceAgreementViewModel();
                    var res1 = _uiVisualizerService.ShowDialog("Common.GenericWindow", agreement);
                    // Registration happens only if the agreement dialog returned true. A declined
                    // or dismissed agreement leaves the window open.
                    if (res1 == true && res1.HasValue)
                    {
                        using (new WaitCursor())
                        {
                            // Hyphens are stripped from the registration code before it is sent,
                            // so "AB-CD-12" goes as "ABCD12". Reading Licence here may trigger its
                            // lazy load.
                            CurrentClientHelper.ClientSecurity.RegisterProduct2(Licence.RegistrationCode.Replace("-", ""), licenseKey);
                        }
                        // Reached only if RegisterProduct2 returned without throwing; a failed
                        // registration leaves the window open and shows the error.
                        CloseActivePopUpCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DAL);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion
        #endregion
        #region Properties

        /// <summary>
        /// Licence associated with the Licence view
        /// </summary>
        public virtual DOLicence Licence
        {
            get
            {
                // Assigns through the setter, so the first load raises a change notification. If
                // GetLicence returns null, the field stays null and every later read calls it
                // again.
                if (_licence == null)
                   Licence = CurrentClientHelper.ClientSecurity.GetLicence();
                return _licence;
            }
            set
            {
                if (_licence == value) return;
                _licence = value;
                NotifyPropertyChanged(_licenceEventArgs);
            }
        }

        /// <summary>
        /// No of days down
        /// </summary>
        public virtual int UnavailableDays
        {
            // TimeSpan.Days keeps only whole days. A last renewal 10 days and 18 hours ago gives
            // 10.
            get { return (DateTime.Now - Licence.LastRenewalDate).Days; }
            set
            {
                // The assigned value is discarded; a set only makes bindings re-read the computed
                // value.
                NotifyPropertyChanged(_unavailableDaysEventArgs);
            }
        }

        public virtual int DaysLeft
        {
            // For example, 30 grace days with 12 unavailable days gives 18. The result goes
            // negative once the grace period is exceeded.
            get { return Licence.GraceDays - UnavailableDays; }
            set
            {
                NotifyPropertyChanged(_daysLeftEventArgs);
            }
        }

        public bool IsReadOnlyMode
        {
            get
            {
                // Read-only from the moment the days left reach zero. With 30 grace days, this
                // starts on day 30 of unavailability.
                if (DaysLeft <= 0)
                    return true;
                return false;
            }
            set { NotifyPropertyChanged(_isReadOnlyModeEventArgs); }
        }

        #endregion
    }
}
