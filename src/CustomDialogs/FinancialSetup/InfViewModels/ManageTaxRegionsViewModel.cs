/*
 * Backs a dialog that shows tax regions as a tree, lets the user add regions and sub-regions, edit
 * and delete them, and choose which region is the default stored in application settings.
 * TaxRegions is loaded lazily from the client financial service, keeping only rows whose ParentID
 * equals CurrentParentID, and each node's IsDefault flag is set by comparing its ID with
 * CurrentTaxRegionID. Add and edit open AddEditTaxRegionVM as a modal window through the UI
 * visualizer. After a change, UpdateTaxRegionDisplayList clears the cached list so the next read
 * reloads it, and broadcasts a mediator message. Setting a default rewrites IsDefault across the
 * whole tree before the new ID is saved to application settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("ManageTaxRegionsViewModel", true)]
    public class ManageTaxRegionsViewModel : InfEditableValidatingViewModelBase
    {
        #region Observable Properties

        /// <summary>
        /// Cached top-level regions; null means not loaded yet, and UpdateTaxRegionDisplayList sets
        /// it back to null to force a reload on the next read.
        /// </summary>
        ObservableCollection<DOFinTaxRegion> _taxRegions;
        public ObservableCollection<DOFinTaxRegion> TaxRegions
        {
            get
            {
                if (_taxRegions == null)
                {
                    // Keeps only rows under CurrentParentID and drops any row with TaxRegionID 0;
                    // with CurrentParentID left at its default of 0, this yields the regions whose
                    // ParentID is 0, and their sub-regions are reached through Children.
                    _taxRegions = new ObservableCollection<DOFinTaxRegion>(CurrentClientHelper.ClientFinancial.GetTaxRegions().Where(x => x.ParentID == CurrentParentID && x.TaxRegionID != 0));
                    // Default flags are recomputed on every load because the list is rebuilt from
                    // the service; e.g. with CurrentTaxRegionID 5 and region 5 a child of region
                    // 2, region 2 gets false here and region 5 gets true through the recursive
                    // call.
                    foreach (DOFinTaxRegion taxRegion in _taxRegions)
                    {
                        taxRegion.IsDefault = taxRegion.TaxRegionID == CurrentTaxRegionID;
                        if (taxRegion.Children != null) MarkDefaultTaxRegionRecursive(taxRegion.Children);
                    }
                }
                return _taxRegions;
            }
            set
            {
                // Notifies on every assignment, with no equality check; assigning null does not
                // reload by itself, and the next get rebuilds the list.
                _taxRegions = value;
                NotifyPropertyChanged(_taxRegionsEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _taxRegionsEventArgs = ObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.TaxRegions);

        AddEditTaxRegionViewModel _addEditTaxRegionVM;
        public AddEditTaxRegionViewModel AddEditTaxRegionVM
        {
            get
            {
                // Lazily creates a fresh editor, so commands that first assign null get a new
                // instance with no state left over from an earlier use.
                if (_addEditTaxRegionVM == null) _addEditTaxRegionVM = new AddEditTaxRegionViewModel();
                return _addEditTaxRegionVM;
            }
            set
            {
                if (_addEditTaxRegionVM == value) return;
                _addEditTaxRegionVM = value;
                NotifyPropertyChanged(_addEditTaxRegionVMEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _addEditTaxRegionVMEventArgs = ObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.AddEditTaxRegionVM);

        /// <summary>
        /// Bound to the tree's selection; the can-execute checks for edit, delete, add-sub-region
        /// and set-default all read it.
        /// </summary>
        DOFinTaxRegion _selectedTaxRegion;
        public DOFinTaxRegion SelectedTaxRegion
        {
            get { return _selectedTaxRegion; }
            set
            {
                if (_selectedTaxRegion == value) return;
                _selectedTaxRegion = value;
                NotifyPropertyChanged(_selectedTaxRegionEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _selectedTaxRegionEventArgs = ObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.SelectedTaxRegion);

        /// <summary>
        /// Filter used by the TaxRegions loader; changing it does not clear the cached list, so the
        /// new value only takes effect on the next reload.
        /// </summary>
        int _currentParentID;
        public int CurrentParentID
        {
            get { return _currentParentID; }
            set
            {
                if (_currentParentID == value) return;
                _currentParentID = value;
                NotifyPropertyChanged(_currentParentIDEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentParentIDEventArgs = ObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.CurrentParentID);

        bool _showOKCancel;
        public bool ShowOKCancel
        {
            get { return _showOKCancel; }
            set
            {
                // Switches the window title between selection mode and management mode; it
                // notifies even when the value is unchanged.
                _showOKCancel = value;
                DisplayName = value ? "Select Tax Region" : "Manage Tax Regions";
                NotifyPropertyChanged(_showOKCancelEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _showOKCancelEventArgs = ObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.ShowOKCancel);

        /// <summary>
        /// Assigned only by SetDefaultTaxRegionRecursive, so it stays null until a default is set
        /// in this dialog.
        /// </summary>
        DOFinTaxRegion _currentDefaultTaxRegion;
        public DOFinTaxRegion CurrentDefaultTaxRegion
        {
            get { return _currentDefaultTaxRegion; }
            set
            {
                if (_currentDefaultTaxRegion == value) return;
                _currentDefaultTaxRegion = value;
                NotifyPropertyChanged(_currentDefaultTaxRegionEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentDefaultTaxRegionEventArgs = InfObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.CurrentDefaultTaxRegion);

        int _currentTaxRegionID;
        public int CurrentTaxRegionID
        {
            get
            {
                // An unset 0 falls back to the Financials_TaxRegion application setting, going
                // through the setter so listeners are notified; if that setting is also 0, every
                // read queries it again.
                if (_currentTaxRegionID == 0)
                    CurrentTaxRegionID = CurrentApplicationSettingContext.Financials_TaxRegion;
                return _currentTaxRegionID;
            }
            set
            {
                if (_currentTaxRegionID == value) return;
                _currentTaxRegionID = value;
                NotifyPropertyChanged(_currentTaxRegionIDEventArgs);
            }
        }
        public static readonly PropertyChangedEventArgs _currentTaxRegionIDEventArgs = InfObservableHelper.CreateArgs<ManageTaxRegionsViewModel>(x => x.CurrentTaxRegionID);
        #endregion

        /// <summary>
        /// Each command's can-execute delegate reads the matching private property every time it is
        /// queried, so availability follows the current SelectedTaxRegion.
        /// </summary>
        public ManageTaxRegionsViewModel()
        {
            NewCommand = new SimpleCommand<object, object>(x => CanExecuteNewCommand, x => ExecuteNewCommand());
            EditCommand = new SimpleCommand<object, object>(x => CanExecuteEditCommand, x => ExecuteEditCommand());
            DeleteCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteCommand, x => ExecuteDeleteCommand());
            SetDefaultCommand = new SimpleCommand<object, object>(x => CanExecuteSetDefaultCommand, x => ExecuteSetDefaultCommand());
            AddNewSubRegionCommand = new SimpleCommand<object, object>(x => CanExecuteAddNewSubRegionCommand, x => ExecuteAddNewSubRegionCommand());

            // Initial title; setting ShowOKCancel replaces it.
            DisplayName = "Tax Regions";
        }

        #region Commands

        private bool CanExecuteNewCommand { get { return true; } }
        public SimpleCommand<object, object> NewCommand { get; private set; }
        private void ExecuteNewCommand()
        {
            try
            {
                // Assigning null makes the next get of AddEditTaxRegionVM create a new editor, so
                // no state from an earlier add or edit carries over.
                AddEditTaxRegionVM = null;
                AddEditTaxRegionVM.CurrentViewMode = ViewMode.AddNew;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditTaxRegionVM);
                // The list is refreshed whatever the dialog returned, since the result of
                // ShowDialog is not read here.
                UpdateTaxRegionDisplayList();
            }
            catch (Exception ex)
            {
                // Each command handler passes the exception to ExceptionHelper.CheckExceptionType
                // with the GlobalException type, then shows the message and logs it to the audit
                // service as a technical event.
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError("NewCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        private bool CanExecuteAddNewSubRegionCommand { get { return SelectedTaxRegion != null; } }
        public SimpleCommand<object, object> AddNewSubRegionCommand { get; private set; }
        private void ExecuteAddNewSubRegionCommand()
        {
            try
            {
                AddEditTaxRegionVM = null;
                AddEditTaxRegionVM.CurrentViewMode = ViewMode.AddNew;
                // Setting ParentID to the selected region's ID makes the new region a sub-region;
                // this runs after the reset, so it applies to the fresh editor's region.
                AddEditTaxRegionVM.CurrentTaxRegion.ParentID = SelectedTaxRegion.TaxRegionID;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditTaxRegionVM);
                UpdateTaxRegionDisplayList();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        bool CanExecuteEditCommand { get { return SelectedTaxRegion != null; } }
        public SimpleCommand<object, object> EditCommand { get; private set; }
        void ExecuteEditCommand()
        {
            try
            {
                // Unlike add, the existing editor is reused and handed the selected object itself,
                // so changes apply to the item shown in the tree; BeginEdit is called before the
                // dialog so the edit can later be ended or cancelled.
                AddEditTaxRegionVM.CurrentTaxRegion = SelectedTaxRegion;
                AddEditTaxRegionVM.CurrentTaxRegion.BeginEdit();
                AddEditTaxRegionVM.CurrentViewMode = ViewMode.Edit;

                // ShowDialog returns a nullable bool; only true commits with EndEdit and refreshes
                // the list, while false or null calls CancelEdit.
                if (_uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditTaxRegionVM) == true)
                {
                    AddEditTaxRegionVM.CurrentTaxRegion.EndEdit();
                    UpdateTaxRegionDisplayList();
                }
                else AddEditTaxRegionVM.CurrentTaxRegion.CancelEdit();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError("EditCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        private bool CanExecuteDeleteCommand
        {
            get
            {
                bool returnValue = false;
                // System regions can never be deleted; a default region passes this check but is
                // refused inside ExecuteDeleteCommand.
                if (SelectedTaxRegion != null && !SelectedTaxRegion.IsSystem)
                    returnValue = true;
                return returnValue;
            }
        }
        public SimpleCommand<object, object> DeleteCommand { get; private set; }
        private void ExecuteDeleteCommand()
        {
            try
            {
                // The default region is blocked with an information message rather than through
                // CanExecute, so the delete command stays enabled for it.
                if (SelectedTaxRegion.IsDefault)
                {
                    _messageBoxService.ShowInformation(
                        string.Format("{0} is the default tax region and cannot be deleted.",
                                      SelectedTaxRegion.TaxRegion));
                }
                else
                {
                    CustomDialogResults result = _messageBoxService.ShowYesNo(
                        string.Format("Are you sure you want to delete tax region {0}?",
                                      SelectedTaxRegion.TaxRegion),
                        CustomDialogIcons.Question);

                    // Deletion and the refresh happen only on an explicit Yes.
                    if (result == CustomDialogResults.Yes)
                    {
                        CurrentClientHelper.ClientFinancial.DeleteTaxRegion(SelectedTaxRegion);
                        UpdateTaxRegionDisplayList();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError("DeleteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        private bool CanExecuteSetDefaultCommand
        {
            get { return SelectedTaxRegion != null && !SelectedTaxRegion.IsDefault; }
        }
        public SimpleCommand<object, object> SetDefaultCommand { get; private set; }
        private void ExecuteSetDefaultCommand()
        {
            try
            {
                // Re-checks the flag, so executing the command on the current default does
                // nothing.
                if (!SelectedTaxRegion.IsDefault)
                {
                    // The flags are rewritten in the in-memory tree first; then the new ID is
                    // written to the settings context, saved through the security service, and the
                    // context is reloaded from that service.
                    SetDefaultTaxRegionRecursive(TaxRegions.ToList());
                    CurrentApplicationSettingContext.Financials_TaxRegion = SelectedTaxRegion.TaxRegionID;
                    CurrentClientHelper.ClientSecurity.SaveApplicationSettings(CurrentApplicationSettingContext);
                    CurrentApplicationSettingContext = CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Technical);
            }
        }

        //Recursively marks the selected tax region as the default tax region
        void SetDefaultTaxRegionRecursive(List<DOFinTaxRegion> taxRegions)
        {
            // Walks every level, children before their parent, clearing IsDefault everywhere
            // except on the node whose ID matches SelectedTaxRegion; e.g. selecting region 7 under
            // region 3 sets 7 to true and 3 to false, and records region 7 in
            // CurrentDefaultTaxRegion and its ID in CurrentTaxRegionID.
            foreach (DOFinTaxRegion taxRegion in taxRegions)
            {
                // Null and empty child lists are skipped rather than recursed into.
                if (taxRegion.Children != null && taxRegion.Children.Count > 0)
                {
                    SetDefaultTaxRegionRecursive(taxRegion.Children);
                }

                // Matches by ID rather than by reference, so the node is found even if the tree
                // holds a different object with the same ID.
                if (taxRegion.TaxRegionID == SelectedTaxRegion.TaxRegionID)
                {
                    taxRegion.IsDefault = true;
                    CurrentDefaultTaxRegion = taxRegion;
                    CurrentTaxRegionID = taxRegion.TaxRegionID;
                }
                else
                {
                    taxRegion.IsDefault = false;
                }
            }
        }

        //Recursively marks the current default tax region among sub-regions
        private void MarkDefaultTaxRegionRecursive(List<DOFinTaxRegion> taxRegions)
        {
            // Uses the same comparison as the TaxRegions loader on each sub-level; unlike
            // SetDefaultTaxRegionRecursive, it reads CurrentTaxRegionID and changes no other
            // state.
            foreach (DOFinTaxRegion taxRegion in taxRegions)
            {
                taxRegion.IsDefault = taxRegion.TaxRegionID == CurrentTaxRegionID;
                if (taxRegion.Children != null) MarkDefaultTaxRegionRecursive(taxRegion.Children);
            }
        }

        #endregion

        void UpdateTaxRegionDisplayList()
        {
            // Setting null both drops the cache and raises a change notification, and the explicit
            // notify raises it again; bound views then read TaxRegions, which reloads from the
            // service.
            TaxRegions = null;
            NotifyPropertyChanged(_taxRegionsEventArgs);
            // Broadcasts Financial.TaxRegionsChanged with payload true to the mediator's
            // registered colleagues.
            Mediator.Instance.NotifyColleagues<bool>("Financial.TaxRegionsChanged", true);
        }
    }

}
