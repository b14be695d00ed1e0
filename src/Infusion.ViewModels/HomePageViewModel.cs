/*
 * View model for the home page that exposes the licence and the company logo for binding, and a
 * command that broadcasts a "Common.Links" message through the Mediator. The licence is fetched
 * from client security on first read and then kept. The logo is decoded again from the application
 * setting on every read. When an "Admin.AppSettingsChangedMessage" arrives, the view model raises
 * a change notification for the logo so that bindings read the setting again.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Cinch;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    #region HomePageViewModel - Navigation Control on About Tab.
    /// <summary>
    /// View Model for the home page, showing the licence details and the company logo.
    /// </summary>
    [ExportViewModel("HomePageViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HomePageViewModel : InfValidatingViewModelBase
    {
        private DOLicence _licence;
        /// <summary>
        /// Built once per type and reused for every notification of this property, so no new event
        /// args are created on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _licenceEventArgs = ObservableHelper.CreateArgs<HomePageViewModel>(x => x.Licence);

        private byte[] _companyLogo;
        public static readonly PropertyChangedEventArgs _companyLogoEventArgs = ObservableHelper.CreateArgs<HomePageViewModel>(x => x.CompanyLogo);

        //Constructor  
        public HomePageViewModel()
        {
            //don't want user to float these pages
            IsFloat = false;
            CanFloat = false;
            DisplayName = "Home";

            // The can-execute part is constant, so the command stays enabled at all times.
            LinksCommand = new SimpleCommand<object, object>(x => CanExecuteLinksCommand, x => ExecuteLinksCommand());
        }

        #region Home Page Links

        #region CanExecuteLinksCommand
        //Checks if the command can execute.
        private bool CanExecuteLinksCommand
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Links Command
        public SimpleCommand<object, object> LinksCommand { get; private set; }
        private void ExecuteLinksCommand()
        {
            try
            {
                //Send message to all listeners 
                Mediator.Instance.NotifyColleagues("Common.Links", true);
            }
            catch (Exception ex)
            {
                // After the type check, the error message is shown to the user and the exception
                // is audited under the UI event category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion

        #endregion

        #region Licence Details

        public DOLicence Licence
        {
            get
            {
                // The licence loads lazily. Assigning through the property raises the change
                // notification. If GetLicence returns null, the next read tries again.
                if (_licence == null)
                    Licence = CurrentClientHelper.ClientSecurity.GetLicence();

                return _licence;
            }
            set
            {
                // Reference comparison skips a notification when the same object is assigned
                // again.
                if (_licence == value)
                    return;

                _licence = value;
                NotifyPropertyChanged(_licenceEventArgs);
            }
        }
        #endregion

        #region CompanyLogo - Images
        public byte[] CompanyLogo
        {
            // The setting value "0" means no logo is set and gives null. Any other value is
            // decoded as base64, and a malformed string makes Convert.FromBase64String throw.
            get
            {
                //Gets the Company Logo
                // -- only if System.CompanyLogo has an image
                if (Convert.ToString(CurrentApplicationSettingContext.System_CompanyLogo) != "0")
                {
                    //btye array to be loaded in to Ui
                    return Convert.FromBase64String(CurrentApplicationSettingContext.System_CompanyLogo);
                }
                else  //no company logo set
                {
                    return null;
                }

            }
            set
            {
                // Arrays compare by reference, so a new array with identical bytes still raises
                // the notification.
                if (_companyLogo == value)
                    return;

                _companyLogo = value;
                NotifyPropertyChanged(_companyLogoEventArgs);
            }
        }
        #endregion

        //
        //Find out when the company logo is updated
        //
        [MediatorMessageSink("Admin.AppSettingsChangedMessage")]
        private void AppSettingsChangedMessageSink(bool dummy)
        {
            //notify new compay logo
            NotifyPropertyChanged(_companyLogoEventArgs);
        }

    }
    #endregion
}
