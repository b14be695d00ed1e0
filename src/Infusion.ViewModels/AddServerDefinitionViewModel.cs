/*
 * Gathers a server entry in a popup: a display name in Server.Text and a server name in
 * Server.Text2, with TCP and HTTP offered through Protocols. AddCommand first runs Validate, which
 * shows a message for each problem it finds. It then checks host availability inside a progress
 * dialog, and if that fails, asks whether to add the server anyway. The popup closes with true
 * when the host answered or the user did not answer No.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System.Net.NetworkInformation;
using Infusion.BusinessUtilities;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Adds a Server Entry.
    /// </summary>
    [ExportViewModel("AddServerDefinitionViewModel ", true)]
    public class AddServerDefinitionViewModel : InfViewModelBase
    {
        #region Data
        public static readonly PropertyChangedEventArgs _serverEventArgs = ObservableHelper.CreateArgs<AddServerDefinitionViewModel>(x => x.Server);
        /// <summary>
        /// A new entry starts out selected.
        /// </summary>
        DOSelectionItem _server = new DOSelectionItem() { IsSelected = true };
        private List<string> _protocols;
        public static readonly PropertyChangedEventArgs _protocolsEventArgs = ObservableHelper.CreateArgs<AddServerDefinitionViewModel>(x => x.Protocols);
        #endregion

        #region Constructors

        public AddServerDefinitionViewModel()
        {
            // Can-execute is always true, so the command stays enabled and all checking happens
            // inside ExecuteAddCommand through Validate.
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand());
            Protocols = new List<string>() { "TCP", "HTTP" };
        }

        #endregion
        #region AddCommand

        private Boolean CanExecuteAddCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> AddCommand { get; private set; }

        private void ExecuteAddCommand()
        {
            IProgressContext _progressContext;

            try
            {
                // Validate has already told the user what is wrong, so returning here just leaves
                // the popup open.
                if (!Validate())
                {
                    return;
                }

                // Written inside the job lambda and read once ShowDialog returns.
                Boolean _hostValid = false;

                _progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                _progressContext.UpdateStatus("Attempting connection with server." + Environment.NewLine + "Please wait ...");
                _progressContext.StartJob(() =>
                                              {
                                                  // Only the server name (Text2) is probed, not the
                                                  // display name.
                                                  _hostValid = CurrentClientHelper.CheckHostAvailabilityAll(Server.Text2);
                                              }, true);

                _progressContext.ShowDialog();

                // Because of short-circuiting, the Yes/No prompt appears only when the probe
                // returned false, and any answer other than No closes the popup as if the host had
                // answered.
                if (_hostValid || _messageBoxService.ShowYesNo("Could not establish a connection with the specified server." + Environment.NewLine +
                    "Add server anyway?", CustomDialogIcons.Question) != CustomDialogResults.No)
                {
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // An exception shows its message and leaves the popup open.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
            }

        }
        #endregion

        #region Server
        public DOSelectionItem Server
        {
            get { return _server; }
            set
            {
                if (_server == value) return;
                _server = value;
                NotifyPropertyChanged(_serverEventArgs);
            }
        }
        #endregion

        #region Protocols
        /// <summary>
        /// Which protocols available (TCP, HTTP)
        /// </summary>
        /// <value>Which protocols available (TCP, HTTP)</value>
        public List<string> Protocols
        {
            get { return _protocols; }
            set
            {
                if (_protocols == value)
                    return;
                _protocols = value;
                NotifyPropertyChanged(_protocolsEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Check form is valid.
        /// </summary>
        private bool Validate()
        {
            Boolean _formValid = true;

            // Both the display name and the server name need non-whitespace text.
            if (String.IsNullOrWhiteSpace(Server.Text) || String.IsNullOrWhiteSpace(Server.Text2))
            {
                _messageBoxService.ShowInformation("Please ensure display name and server name are complete.");
                _formValid = false;
            }

            if (Server.Text2 != null && Server.Text2.Contains("http://"))
            {
                _messageBoxService.ShowInformation("Server name cannot contain http://");
                _formValid = false;
            }

            return _formValid;
        }
    }
}
