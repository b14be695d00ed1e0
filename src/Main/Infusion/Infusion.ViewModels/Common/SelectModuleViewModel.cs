using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using System.Linq;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for SelectModuleViewModel.
    /// </summary>
    [ExportViewModel("SelectModuleViewModel", true)]
    public class SelectModuleViewModel : InfViewModelBase
    {
        #region Properties

        #region Modules

        private ObservableCollection<string> _modules;

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public ObservableCollection<string> Modules
        {
            get
            {
                // The list is built once per instance on first read. Assigning a new collection
                // replaces it and notifies.
                if (_modules == null)
                {
                    List<string> allModules = new List<string>();

                    //The special function module is always listed, otherwise it won't display in switch module
                    //just like a tag, which can access on all the module
                    allModules.Add("Staff");

                    List<DOLookupInternal> moduleRelatedInternalLookups = CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.ModuleRelatedInternalLookups);

                    string moduleName;
                    foreach (var module in moduleRelatedInternalLookups)
                    {
                        // Each lookup's Member is mapped to its InfusionModules name. A value not
                        // defined in the enum gives a null name.
                        moduleName = Enum.GetName(typeof(InfusionModules), module.Member);
                        // Several lookups can map to the same module, so each name is kept only
                        // once.
                        if (allModules.Contains(moduleName) == false)
                            allModules.Add(moduleName);
                    }

                    // The list is sorted alphabetically, so Staff takes its sorted position rather
                    // than staying first.
                    allModules.Sort();

                    _modules = new ObservableCollection<string>(allModules);
                }

                return _modules;
            }
            set
            {
                if (_modules == value) return;
                _modules = value;
                NotifyPropertyChanged(_modulesEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="Modules" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _modulesEventArgs = ObservableHelper.CreateArgs<SelectModuleViewModel>(x => x.Modules);

        #endregion Modules

        #region SelectedModule

        private string _selectedModule;

        /// <summary>
        /// Gets or sets the selected module.
        /// </summary>
        /// <value>The selected module.</value>
        public string SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                if (_selectedModule == value) return;
                _selectedModule = value;
                NotifyPropertyChanged(_selectedModuleEventArgs);
            }
        }

        /// <summary>
        /// The <see cref="SelectedModule" /> notify property changed event arguments.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedModuleEventArgs = ObservableHelper.CreateArgs<SelectModuleViewModel>(x => x.SelectedModule);

        #endregion SelectedModule

        #endregion Properties

        // NB: Be careful when injecting services via constructor, the dependency injection container (e.g. MEF) is normally responsible for creating instances
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectModuleViewModel"/> class.
        /// </summary>
        public SelectModuleViewModel()
        {
            OKCommand = new SimpleCommand<Object, Object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }

        #region OKCommand
        /// <summary>
        /// Gets a value indicating whether the OKCommand can be executed or not.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can execute OKCommand; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the OKCommand
        /// </summary>
        /// <value>The OKCommand</value>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }

        /// <summary>
        /// Executes the OKCommand.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // Closes the popup with true as the result. SelectedModule holds whatever the user
                // picked, which may still be null.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }
        #endregion OKCommand

    }
}
