/*
 * Lists the periodic charges of one entity, identified by the ID and PeriodicChargeEntityType
 * passed to the constructor, and lets the user add, edit and delete them. Add and Edit open
 * AddEditPeriodicChargeViewModel in the Common.GenericWindow dialog. After a positive dialog
 * result or a confirmed delete, the list is set to null. The PeriodicCharges getter treats null as
 * not loaded, so the next read fetches the charges again and queues selection of the first one.
 * Edit and Delete stay disabled while SelectedCharge is null.
 */
using Cinch;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Customers;
using System.Collections.ObjectModel;

namespace Infusion.ViewModels
{
    public class PeriodicChargesViewModel : InfViewModelBase
    {
        private Int32 _entityID;
        private PeriodicChargeEntityType _type;

        #region Constructor
        public PeriodicChargesViewModel(Int32 entityID, PeriodicChargeEntityType type)
        {
            // ///////////////////////////////////////////////////////////////////////
            //
            //  Set up the commands
            //
            // ///////////////////////////////////////////////////////////////////////

            // DoubleClick Command
            DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());

            // Delete Charge Command
            DeleteChargeCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteChargeCommand, x => ExecuteDeleteChargeCommand());

            // Edit Charge
            EditChargeCommand = new SimpleCommand<object, object>(x => CanExecuteEditChargeCommand, x => ExecuteEditChargeCommand());

            // Add Charge Command
            AddChargeCommand = new SimpleCommand<object, object>(x => CanExecuteAddChargeCommand, x => ExecuteAddChargeCommand());

            // The command lambdas read these fields only when they run, which is after
            // construction has finished.
            _entityID = entityID;
            _type = type;
        }
        #endregion

        #region Command Methods

        private bool CanExecuteAddChargeCommand { get { return true; } }
        public SimpleCommand<object, object> AddChargeCommand { get; private set; }
        /// <summary>
        /// The new charge comes from CreatePeriodicCharge for this entity's type and ID. The list
        /// is reset only when ShowDialog returns true; comparing with true means a false or null
        /// result leaves the list as it is.
        /// </summary>
        private void ExecuteAddChargeCommand()
        {
            try
            {
                AddEditPeriodicChargeViewModel vm = new AddEditPeriodicChargeViewModel();
                vm.CurrentViewMode = ViewMode.Add;
                vm.CurrentCharge = CurrentClientHelper.ClientCustomers.CreatePeriodicCharge(_type, _entityID);
                vm.DisplayName = "Add Periodic Charge";

                if (_uiVisualizerService.ShowDialog("Common.GenericWindow", vm) == true)
                {
                    PeriodicCharges = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }

        private bool CanExecuteEditChargeCommand { get { return SelectedCharge != null; } }
        public SimpleCommand<object, object> EditChargeCommand { get; private set; }
        private void ExecuteEditChargeCommand()
        {
            try
            {
                AddEditPeriodicChargeViewModel vm = new AddEditPeriodicChargeViewModel();
                vm.CurrentViewMode = ViewMode.Edit;
                // The charge is fetched again by its PeriodicChargeID rather than passing
                // SelectedCharge itself to the dialog.
                vm.CurrentCharge = CurrentClientHelper.ClientCustomers.GetPeriodicChargeByPeriodicChargeID(SelectedCharge.PeriodicChargeID);
                vm.DisplayName = "Edit Periodic Charge";

                if (_uiVisualizerService.ShowDialog("Common.GenericWindow", vm) == true)
                {
                    PeriodicCharges = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }

        private bool CanExecuteDeleteChargeCommand { get { return SelectedCharge != null; } }
        public SimpleCommand<object, object> DeleteChargeCommand { get; private set; }
        private void ExecuteDeleteChargeCommand()
        {
            try
            {
                // The delete and the list reset happen only on a Yes answer. If
                // DeletePeriodicCharge throws, the reset is skipped and the error is shown and
                // logged.
                if (_messageBoxService.ShowYesNo("Are you sure you want to deleted the Customer Periodic Charge?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientCustomers.DeletePeriodicCharge(SelectedCharge.PeriodicChargeID);
                    PeriodicCharges = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }

        private bool CanExecuteDoubleClickCommand { get { return true; } }
        public SimpleCommand<object, object> DoubleClickCommand { get; private set; }
        private void ExecuteDoubleClickCommand()
        {
            try
            {
                // The selection is checked here as well, so a double click does nothing when no
                // charge is selected or the view is not in Edit mode.
                if (CurrentViewMode == ViewMode.Edit && SelectedCharge != null)
                    EditChargeCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Internal);
            }
        }
        #endregion

        #region Properties


        private ObservableCollection<DOPeriodicCharge> _periodicCharges;
        public static readonly PropertyChangedEventArgs _periodicChargesEventArgs = InfObservableHelper.CreateArgs<PeriodicChargesViewModel>(x => x.PeriodicCharges);
        public ObservableCollection<DOPeriodicCharge> PeriodicCharges
        {
            get
            {
                // A null field means the list must be loaded from GetPeriodicChargesByEntity. The
                // commands set it to null after a change to force that reload.
                if (_periodicCharges == null)
                {
                    _periodicCharges = new ObservableCollection<DOPeriodicCharge>(CurrentClientHelper.ClientCustomers.GetPeriodicChargesByEntity(_type, _entityID));

                    // The first charge is selected through the current thread's dispatcher at
                    // Loaded priority rather than inline, so the selection happens after this
                    // getter has returned the new collection. On an empty list, FirstOrDefault
                    // gives null, which keeps Edit and Delete disabled.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate()
                    {
                        SelectedCharge = _periodicCharges.FirstOrDefault();
                    }),
                    System.Windows.Threading.DispatcherPriority.Loaded,
                    null);
                }
                return _periodicCharges;
            }
            set
            {
                // If the list was never read, assigning null returns here without notifying, so no
                // reload is triggered until the getter is first called.
                if (_periodicCharges == value)
                    return;

                _periodicCharges = value;
                NotifyPropertyChanged(_periodicChargesEventArgs);
            }
        }

        private DOPeriodicCharge _selectedCharge;
        public static readonly PropertyChangedEventArgs _selectedChargeEventArgs = InfObservableHelper.CreateArgs<PeriodicChargesViewModel>(x => x.SelectedCharge);
        /// <summary>
        /// Drives whether Edit and Delete can run; both commands act on the charge held here.
        /// </summary>
        public DOPeriodicCharge SelectedCharge
        {
            get { return _selectedCharge; }
            set
            {
                if (_selectedCharge == value)
                    return;

                _selectedCharge = value;
                NotifyPropertyChanged(_selectedChargeEventArgs);
            }
        }
        #endregion
    }
}
