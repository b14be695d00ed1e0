#region Using Directives

using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows;

#endregion Using Directives

namespace Infusion.ViewModels
{
    #region Class Definitions

    /// <summary>
    ///  Relogin screen view model
    /// </summary>
    [ExportViewModel("ReloginViewModel", true)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ReloginViewModel : InfViewModelBase, Cinch.IViewStatusAwareInjectionAware
    {
        #region Data

        #region Private        
        /// <summary>
        /// Because the view model is shared, this flag is reset each time the view loads.
        /// </summary>
        private bool _loginSuccess;
        
        #endregion

        #region Public
        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Initialise the ReloginViewModel class.
        /// </summary>
        public ReloginViewModel()
        {
            base.DisplayName = "Session expired";
        }

        #endregion

        /// <summary>
        /// Inject the location of the view relative to this viewmodel
        /// </summary>
        /// <param name="viewAwareStatusService">the view aware service object</param>
        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            _viewAwareStatusService = viewAwareStatusService;
            // Each call adds another pair of handlers to the supplied service.
            _viewAwareStatusService.ViewLoaded += new Action(_viewAwareStatusService_ViewLoaded);
            _viewAwareStatusService.ViewUnloaded += new Action(_viewAwareStatus_ViewUnloaded);
        }

        void _viewAwareStatus_ViewUnloaded()
        {
            // Closing the view without a successful login shuts down the whole application.
            if (!_loginSuccess)
            {
                Application.Current.Shutdown();
            }
            else
            {
                Mediator.Instance.NotifyColleagues<bool>("Common.SessionReactivated", true);
            }
        }

        void _viewAwareStatusService_ViewLoaded()
        {
           // Cleared on every load so a success from an earlier session expiry does not carry
           // over.
           _loginSuccess = false;
           // Tells other colleagues the session timed out while this view is shown.
           Mediator.Instance.NotifyColleagues<bool>("Security.LoginTimeout", true);
        }

        /// <summary>
        /// Checks the succes of a login - if so shutdown the script screen
        /// </summary>
        /// <param name="success"></param>
        [MediatorMessageSink("Security.LoginStatus")]
        private void LoginStatusMessageSink(bool success)
        {
            // A failed login is ignored here, leaving the view open for another attempt.
            if (success)
            {
                _loginSuccess = true;
                //Since we need to reauthenticate, the UserSession and ApplicationSettings will
                //have been changed, so anyone subscribing to property changes, to those properties
                //if necessary should rebind.
                this.NotifyPropertyChanged(InfViewModelBase._currentUserSessionEventArgs);
                this.NotifyPropertyChanged(InfViewModelBase._currentApplicationSettingContextEventArgs);
                
                //Always close on successful login
                this.RaiseCloseRequest(true); 
            }
        }
    }
    #endregion
}
