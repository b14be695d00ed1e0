/*
 * Lists the service entries from the per-user "infusion.client" configuration section as
 * selectable items. It lets the user add entries through a definition dialog, and on save it
 * rewrites the client configuration from the selected items. SelectedServers loads from the
 * configuration on first read, Refresh replaces it with a fresh read, and Add appends to it in
 * memory only, so nothing reaches the file until Save runs. Each item maps Text to the service
 * name, Text2 to the server, Text3 to the port and Text4 to the protocol, both when reading and
 * when saving.
 */
#region Using Directives

using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO.Compression;
using System.Linq.Expressions;

#endregion Using Directives

namespace Infusion.ViewModels
{
    /// <summary>
    ///  ManagedServers screen view model
    /// </summary>
    [ExportViewModel("ManageServersViewModel", true)]
    public class ManageServersViewModel : InfValidatingViewModelBase
    {
        /// <summary>
        /// Null until SelectedServers is first read, which fills it from the configuration.
        /// </summary>
        private ObservableCollection<DOSelectionItem> _selectedServers;

        #region Commands

        #region SaveCommand

        private bool CanExecuteSaveCommand
        {
            get { return true; }
        }

        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> SaveCommand { get; private set; }
        /// <summary>
        /// All configured entries are deleted first, then only the items still selected are added
        /// back, so unticking an item removes it from the configuration.
        /// </summary>
        private void ExecuteSaveCommand(object args)
        {
            try
            {
                //Clear the config file.
                ResourceManagementHelper.DeleteAllFromClientConfig();

                //Recreate the list from selected items.
                Configuration jconfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var jsection = jconfig.GetSection("infusion.client") as CommonUtilities.ConfigSections.ClientConfigSection;
                jsection.Services.Clear();
                    
                foreach (var s in SelectedServers)
                {
                    if (s.IsSelected)
                    {
                        int port;
                        // A port that does not parse as an integer falls back to 14742: e.g.
                        // "8080" is saved as 8080, while "" or "abc" is saved as 14742.
                        if (!Int32.TryParse(s.Text3, out port))
                            port = 14742;
                        // Argument order follows the mapping used in GetServersFromClientConfig:
                        // name, server, port, protocol.
                        ResourceManagementHelper.AddServiceToClientConfig(s.Text, s.Text2, port, s.Text4);
                    }
                }

                // The popup closes with true only after every selected item has been written; an
                // exception leaves it open with the error shown.
                CloseActivePopUpCommand.Execute(true);
				
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
                //Log exception on the server for easier admin
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
            }
        }

        #endregion

        #region RefreshCommand

        private bool CanExecuteRefreshCommand
        {
            get { return true; }
        }

        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> RefreshCommand { get; private set; }
        private void ExecuteRefreshCommand(object args)
        {
            try
            {
                // Assigning a new collection raises the SelectedServers change so bound views pick
                // up the fresh read; the popup then closes with true.
                SelectedServers = GetServersFromClientConfig();
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError("RefreshCommand Error:" + ex.Message);
                //Log exception on the server for easier admin
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
            }
        }

        #endregion

        #region ServersChangedCommand

        private bool CanExecuteServersChangedCommand
        {
            get { return true; }
        }

        /// <summary> Exposed command. </summary>
        public SimpleCommand<object, object> ServersChangedCommand { get; private set; }
        private void ExecuteServersChangedCommand(object x)
        {
            try
            {
                Console.WriteLine("");
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError("ServersChangedCommand Error:" + ex.Message);
                //Log exception on the server for easier admin
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
            }
        }

        #endregion

        #region AddCommand

        private bool CanExecuteAddCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddCommand { get; private set; }
        private void ExecuteAddCommand()
        {
            try
            {
                AddServerDefinitionViewModel asdvm = new AddServerDefinitionViewModel();
                // Pre-filled with the same default port that Save falls back to for unparseable
                // values.
                asdvm.Server.Text3 = "14742";
                var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", asdvm);
                // Comparing a bool? with true treats null and false alike, and the new item is
                // discarded. An accepted item joins the list only in memory and is written by Save
                // if selected.
                if (result == true)
                    SelectedServers.Add(asdvm.Server);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                //Log exception on the server for easier admin
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
            }
        }

        #endregion
        #endregion
        public static readonly PropertyChangedEventArgs _selectedServersEventArgs =
            ObservableHelper.CreateArgs<ManageServersViewModel>(x => x.SelectedServers);

        public ManageServersViewModel()
        {
            //Set Title
            base.DisplayName = "Manage Servers";

            //Setup Commands
            SaveCommand = new SimpleCommand<object, object>(x => CanExecuteSaveCommand, x => ExecuteSaveCommand(x));
            RefreshCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshCommand, x => ExecuteRefreshCommand(x));
            ServersChangedCommand = new SimpleCommand<object, object>(x => CanExecuteServersChangedCommand, x => ExecuteServersChangedCommand(x));
            // AddCommand ignores the command parameter; the other three commands pass it through.
            AddCommand = new SimpleCommand<object, object>(x => CanExecuteAddCommand, x => ExecuteAddCommand( ));
        }


        /// <summary>
        /// Gets/sets the SelectedServers collection.
        /// </summary>
        public ObservableCollection<DOSelectionItem> SelectedServers
        {
            get
            {
                // The first read opens the configuration file, so reading this property can raise
                // whatever GetServersFromClientConfig raises.
                if (_selectedServers == null)
                {
                    _selectedServers = this.GetServersFromClientConfig();
                }
                return _selectedServers;
            }
            set
            {
                // Reference comparison: reassigning the same collection raises no notification.
                if (_selectedServers == value)
                    return;

                _selectedServers = value;
                NotifyPropertyChanged(_selectedServersEventArgs);
            }
        }

        /// <summary>
        /// Method to extract available Infusion servers from the configuration file.
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<DOSelectionItem> GetServersFromClientConfig()
        {
            var servers = new ObservableCollection<DOSelectionItem>();

            // Opens the configuration at the per-user roaming and local level, the same level
            // Save's cleanup opens.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            // The as-cast yields null if the section is missing or of another type, and the Count
            // read below needs it present.
            CommonUtilities.ConfigSections.ClientConfigSection section = config.GetSection("infusion.client") as CommonUtilities.ConfigSections.ClientConfigSection;

            int listCount = section.Services.Count;

            for (int i = 0; i < listCount; i++)
            {
                // Each entry is converted separately, so one failing entry is logged and skipped
                // while the rest still load.
                try
                {
                    DOSelectionItem item = new DOSelectionItem();
                    // Every loaded entry starts selected, so saving without changes writes all of
                    // them back.
                    item.IsSelected = true;
                    item.Text = section.Services[i].Name;
                    item.Text2 = section.Services[i].Server;
                    item.Text3 = section.Services[i].Port;
                    item.Text4 = section.Services[i].Protocol;
                    servers.Add(item);
                }
                catch (Exception ex)
                {
                    CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.InfRepository);//log exception
                }
            }

            // Saves only modified settings and refreshes the cached section, so later
            // ConfigurationManager reads of "infusion.client" come from the file.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("infusion.client");

            return servers;
        }
    }
}
