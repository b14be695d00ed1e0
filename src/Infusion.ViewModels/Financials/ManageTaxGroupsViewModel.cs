/*
 * Backs a screen for managing tax groups and tax settings. Commands open modal dialogs through
 * _uiVisualizerService using two child view models that are created on demand, then reload the
 * group list or the default region from the answers. TaxText, the default region and the tax basis
 * picked in TaxTypes are written back into CurrentApplicationSettingContext. Every command body is
 * wrapped in the same handler, which passes the exception to ExceptionHelper, shows its message
 * and logs it through ClientAudit.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MEFedMVVM.ViewModelLocator;
    using Cinch;
    using System.ComponentModel;
    using System.Windows.Data;
    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.DataObjects.Financials;

    [ExportViewModel("ManageTaxGroupsViewModel", true)]
    public class ManageTaxGroupsViewModel : InfEditableValidatingViewModelBase
    {
        private List<DOLookupInternal> _taxTypes;
        /// <summary>
        /// Built once per class and reused by every NotifyPropertyChanged call for TaxTypes; the
        /// other static event-args fields follow the same pattern for their own properties.
        /// </summary>
        public static readonly PropertyChangedEventArgs _taxTypesEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.TaxTypes);

        /// <summary>
        /// Starts true; nothing in this class changes it, so only a binding or outside caller can
        /// turn it off.
        /// </summary>
        private bool _taxNameEditing = true;
        public static readonly PropertyChangedEventArgs _taxNameEditingEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.TaxNameEditing);

        /// <summary>
        /// Initializes a new instance of the ManageTaxGroupsViewModel class.
        /// </summary>
        public ManageTaxGroupsViewModel()
        {

            // Each command pairs a can-execute delegate reading a CanExecute property with an
            // execute delegate calling the matching Execute method.
            this.TaxRegionsCommand = new SimpleCommand<Object, Object>(
                delegate
                {
                    return CanExecuteTaxRegionsCommand;
                },
                delegate
                {
                    ExecuteTaxRegionsCommand();
                });

            this.AddCommand = new SimpleCommand<Object, Object>(
                delegate
                {
                    return CanExecuteAddCommand;
                },
                delegate
                {
                    ExecuteAddCommand();
                });

            this.EditCommand = new SimpleCommand<Object, Object>(
                delegate
                {
                    return CanExecuteEditCommand;
                },
                delegate
                {
                    ExecuteEditCommand();
                });

            this.DeleteCommand = new SimpleCommand<Object, Object>(
              delegate
              {
                  return CanExecuteDeleteCommand;
              },
              delegate
              {
                  ExecuteDeleteCommand();
              });

            this.SelectTaxRegionCommand = new SimpleCommand<Object, Object>(
              delegate
              {
                  return CanExecuteSelectTaxRegionCommand;
              },
              delegate
              {
                  ExecuteSelectTaxRegionCommand();
              });

            this.DisplayName = "Tax";

            // The stored setting holds only an ID, so it is resolved against the current region
            // list.
            int defaultTaxRegionID = this.CurrentApplicationSettingContext.Financials_TaxRegion;

            // SingleOrDefault leaves DefaultTaxRegion null when no region has this ID, and throws
            // if two regions share it.
            this.DefaultTaxRegion = this.CurrentClientHelper.ClientFinancial.GetTaxRegions().SingleOrDefault(x => x.TaxRegionID == defaultTaxRegionID);
        }

        #region TaxRegionsCommand

        private bool CanExecuteTaxRegionsCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> TaxRegionsCommand { get; private set; }

        private void ExecuteTaxRegionsCommand()
        {
            try
            {
                // The region dialog view model is reused between openings, so its fields are set
                // again each time before it is shown.
                this.ManageTaxRegionsVM.ShowOKCancel = true;
                this.ManageTaxRegionsVM.CurrentDefaultTaxRegion = this.DefaultTaxRegion;
                _uiVisualizerService.ShowDialog("Common.GenericWindow", this.ManageTaxRegionsVM);
                // The region is read back whatever the dialog returned, so a value changed inside
                // the dialog is kept even if it was closed with Cancel.
                this.DefaultTaxRegion = this.ManageTaxRegionsVM.CurrentDefaultTaxRegion;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("TaxRegionsCommand Error:" + ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Other);
            }
        }

        #endregion

        #region AddCommand

        private bool CanExecuteAddCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> AddCommand { get; private set; }

        private void ExecuteAddCommand()
        {
            try
            {
                // Clearing the field makes the lazy getter on the next line build a fresh
                // AddEditTaxGroupViewModel, so nothing left over from an earlier add or edit
                // carries into this one.
                this.AddEditTaxGroupVM = null;

                this.AddEditTaxGroupVM.CurrentViewMode = ViewMode.Add;
                bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", this.AddEditTaxGroupVM);
                // ShowDialog returns a nullable bool; only an explicit true reloads the list,
                // while false or null leaves it as it was.
                if (showDialog != null && (bool)showDialog == true)
                {
                    UpdateDisplay();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("AddCommand Error:" + ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Other);
            }
        }

        #endregion

        #region EditCommand

        private bool CanExecuteEditCommand
        {
            get
            {
                bool retVal = false;
                // System tax groups can be neither edited nor deleted, and with no selection both
                // commands stay disabled.
                if (this.SelectedTaxGroup != null && this.SelectedTaxGroup.IsSystem == false)
                {
                    retVal = true;
                }
                return retVal;
            }
        }

        public SimpleCommand<Object, Object> EditCommand { get; private set; }

        private void ExecuteEditCommand()
        {
            try
            {
                // Resets the dialog view model through the lazy getter, as in ExecuteAddCommand.
                this.AddEditTaxGroupVM = null;
                this.AddEditTaxGroupVM.CurrentViewMode = ViewMode.Edit;

                this.AddEditTaxGroupVM.CurrentTaxGroup = this.SelectedTaxGroup;
                // BeginEdit is called before the dialog opens, so EndEdit on OK or CancelEdit
                // otherwise closes the edit session that was opened here.
                this.AddEditTaxGroupVM.CurrentTaxGroup.BeginEdit();

                bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", this.AddEditTaxGroupVM);
                if (showDialog != null && (bool)showDialog == true)
                {
                    this.AddEditTaxGroupVM.CurrentTaxGroup.EndEdit();
                    UpdateDisplay();
                }
                else
                {
                    this.AddEditTaxGroupVM.CurrentTaxGroup.CancelEdit();
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("EditCommand Error:" + ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Other);
            }
        }

        #endregion

        #region DeleteCommand

        private bool CanExecuteDeleteCommand
        {
            get
            {
                bool retVal = false;
                if (this.SelectedTaxGroup != null && this.SelectedTaxGroup.IsSystem == false)
                {
                    retVal = true;
                }
                return retVal;
            }
        }

        public SimpleCommand<Object, Object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {

                // The name is captured before the delete call so the confirmation message can
                // still show it afterwards.
                string name = SelectedTaxGroup.TaxGroup;
                CurrentClientHelper.ClientFinancial.DeleteTaxGroup(SelectedTaxGroup);
                // Reloads through the public setter, which raises the change notification because
                // a new list instance never equals the old one.
                TaxGroups = CurrentClientHelper.ClientFinancial.GetTaxGroups(false).Where(x => !x.IsDeleted).ToList();

                _messageBoxService.ShowInformation(string.Format("The tax group {0} was deleted.", name));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DeleteCommand Error:" + ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Other);
            }
        }

        #endregion

        #region SelectTaxRegionCommand

        private bool CanExecuteSelectTaxRegionCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<Object, Object> SelectTaxRegionCommand { get; private set; }

        private void ExecuteSelectTaxRegionCommand()
        {
            try
            {
                this.ManageTaxRegionsVM.ShowOKCancel = true;
                // Unlike TaxRegionsCommand, nothing is taken over unless the dialog returns true.
                bool? showDialog = _uiVisualizerService.ShowDialog("Common.GenericWindow", this.ManageTaxRegionsVM);
                if (showDialog != null && (bool)showDialog == true)
                {
                   
                    // The region is looked up again by the selected ID in a fresh region list
                    // instead of taking the dialog's object; FirstOrDefault gives null if the ID
                    // is no longer present.
                    DefaultTaxRegion =
                        this.CurrentClientHelper.ClientFinancial.GetTaxRegions()
                            .FirstOrDefault(x => x.TaxRegionID == ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID);
                    // Persisting the ID means the next ManageTaxGroupsViewModel constructor
                    // resolves this region as its default.
                    this.CurrentApplicationSettingContext.Financials_TaxRegion = ManageTaxRegionsVM.SelectedTaxRegion.TaxRegionID;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("SelectTaxRegionCommand Error:" + ex.Message);
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Other);
            }
        }

        #endregion

        public List<DOLookupInternal> TaxTypes
        {
            get
            {
                if (_taxTypes == null)
                {
                    // Assigning through the property, not the field, runs the setter so the view
                    // hookup and initial selection happen on first read.
                    TaxTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.Financials_TaxBasisType);
                }
                return _taxTypes;
            }

            set
            {
                // Reference equality check; assigning the same list again skips the notification
                // and the handler wiring.
                if (_taxTypes == value)
                    return;
                _taxTypes = value;
                NotifyPropertyChanged(_taxTypesEventArgs);
                var view = CollectionViewSource.GetDefaultView(_taxTypes);
                // Removing before adding keeps exactly one handler on the default view even when
                // the setter runs again for a list whose view was already wired.
                view.CurrentChanged -= new EventHandler(typeCV_CurrentChanged);
                view.CurrentChanged += new EventHandler(typeCV_CurrentChanged);

                // Selects the entry whose Member equals the saved tax basis, e.g. a saved basis
                // with value 2 selects the entry with Member 2; this move fires
                // typeCV_CurrentChanged, which writes the same value back.
                view.MoveCurrentTo(_taxTypes.FirstOrDefault(x => x.Member == (int)CurrentApplicationSettingContext.Financials_TaxBasis));
            }
        }

        /// <summary>
        /// Runs whenever the selection in the tax-type view changes and stores the newly chosen
        /// entry's Member as the tax basis setting.
        /// </summary>
        private void typeCV_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView lcv = sender as ListCollectionView;
            // A null current item, as when no entry matches or the selection is cleared, leaves
            // the stored basis unchanged.
            if (lcv.CurrentItem != null)
            {
                CurrentApplicationSettingContext.Financials_TaxBasis = (TaxBasisType)((DOLookupInternal)lcv.CurrentItem).Member;
            }
        }

        public bool TaxNameEditing
        {
            get { return _taxNameEditing; }
            set
            {
                if (_taxNameEditing == value)
                    return;
                _taxNameEditing = value;
                NotifyPropertyChanged(_taxNameEditingEventArgs);
            }
        }

        #region TaxGroups

        private List<DOFinTaxGroup> _taxGroups;
        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.TaxGroups);

        /// <summary>
        /// Holds only groups not flagged IsDeleted; the getter loads and filters once, and later
        /// refreshes come from ExecuteDeleteCommand or UpdateDisplay.
        /// </summary>
        public List<DOFinTaxGroup> TaxGroups
        {
            get
            {
                if (_taxGroups == null)
                {
                    _taxGroups = CurrentClientHelper.ClientFinancial.GetTaxGroups(false);
                    _taxGroups = _taxGroups.Where(x => !x.IsDeleted).ToList();
                }
                return _taxGroups;
            }
            set
            {
                if (_taxGroups == value)
                    return;
                _taxGroups = value;
                NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        #endregion



        #region ManageTaxRegionsVM

        private ManageTaxRegionsViewModel _manageTaxRegionsVM;

        public static readonly PropertyChangedEventArgs _manageTaxRegionsVMEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.ManageTaxRegionsVM);

        /// <summary>
        /// Created lazily and then kept, so the same region dialog view model and its state are
        /// shared by TaxRegionsCommand and SelectTaxRegionCommand.
        /// </summary>
        public virtual ManageTaxRegionsViewModel ManageTaxRegionsVM
        {
            get
            {
                if (_manageTaxRegionsVM == null)
                {
                    _manageTaxRegionsVM = new ManageTaxRegionsViewModel();
                }
                return _manageTaxRegionsVM;
            }
            set
            {
                if (_manageTaxRegionsVM == value)
                    return;
                _manageTaxRegionsVM = value;
                NotifyPropertyChanged(_manageTaxRegionsVMEventArgs);
            }
        }

        #endregion

        #region AddEditTaxGroupVM

        private AddEditTaxGroupViewModel _addEditTaxGroupVM;

        public static readonly PropertyChangedEventArgs _addEditTaxGroupVMEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.AddEditTaxGroupVM);

        /// <summary>
        /// Lazily created; Add and Edit set this to null first to force a new instance for each
        /// dialog.
        /// </summary>
        public AddEditTaxGroupViewModel AddEditTaxGroupVM
        {
            get
            {
                if (_addEditTaxGroupVM == null)
                {
                    _addEditTaxGroupVM = new AddEditTaxGroupViewModel();
                }
                return _addEditTaxGroupVM;
            }
            set
            {
                if (_addEditTaxGroupVM == value)
                    return;
                _addEditTaxGroupVM = value;
                NotifyPropertyChanged(_addEditTaxGroupVMEventArgs);
            }
        }

        #endregion

        #region FinTaxGroup

        private DOFinTaxGroup _finTaxGroup;

        public static readonly PropertyChangedEventArgs _finTaxGroupEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.SelectedTaxGroup);

        /// <summary>
        /// Bound selection that gates EditCommand and DeleteCommand and supplies the group they act
        /// on.
        /// </summary>
        public DOFinTaxGroup SelectedTaxGroup
        {
            get
            {
                return _finTaxGroup;
            }
            set
            {
                if (_finTaxGroup == value)
                    return;
                _finTaxGroup = value;
                NotifyPropertyChanged(_finTaxGroupEventArgs);
            }
        }

        #endregion

        #region DefaultTaxRegion

        private DOFinTaxRegion _defaultTaxRegion;

        public static readonly PropertyChangedEventArgs _defaultTaxRegionEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.DefaultTaxRegion);

        /// <summary>
        /// Resolved from the stored region ID in the constructor and replaced by the two region
        /// commands; stays null when no region matches.
        /// </summary>
        public DOFinTaxRegion DefaultTaxRegion
        {
            get
            {
                return _defaultTaxRegion;
            }
            set
            {
                if (_defaultTaxRegion == value)
                    return;
                _defaultTaxRegion = value;
                NotifyPropertyChanged(_defaultTaxRegionEventArgs);
            }
        }

        #endregion

        #region TaxText

        private string _taxText;

        public static readonly PropertyChangedEventArgs _taxTextEventArgs = ObservableHelper.CreateArgs<ManageTaxGroupsViewModel>(x => x.TaxText);

        public string TaxText
        {
            get
            {
                // Read from settings only while the field is null, so if the setting itself is
                // null it is read again on every get.
                if (_taxText == null)
                {
                    _taxText = this.CurrentApplicationSettingContext.Financials_TaxName;
                }
                return _taxText;
            }
            set
            {
                if (_taxText == value)
                    return;
                _taxText = value;
                // Every accepted change is written straight through to the application setting,
                // with no separate save step.
                this.CurrentApplicationSettingContext.Financials_TaxName = _taxText;
                NotifyPropertyChanged(_taxTextEventArgs);
            }
        }

        #endregion

        #region Dependents

        /// <summary>
        /// Reloads the non-deleted groups after a dialog returns OK, writing the field directly and
        /// always raising the notification, so a view bound to TaxGroups refreshes even if the
        /// setter's equality check would have skipped it.
        /// </summary>
        private void UpdateDisplay()
        {
            _taxGroups = CurrentClientHelper.ClientFinancial.GetTaxGroups(false);
            _taxGroups = _taxGroups.Where(x => !x.IsDeleted).ToList();
            NotifyPropertyChanged(_taxGroupsEventArgs);
        }
 
        #endregion
    }
}
