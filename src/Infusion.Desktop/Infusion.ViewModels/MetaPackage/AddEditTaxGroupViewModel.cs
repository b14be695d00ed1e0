/*
 * Edits one tax group in a popup and keeps the group's member tax rates in an observable TaxRates
 * list that the view binds to. Assigning CurrentTaxGroup loads the group's linked rates by
 * matching their IDs against the full rate list from ClientFinancial. The add and delete commands
 * then change TaxRates in memory only. Nothing is persisted until SaveCommand rebuilds the group's
 * link list from TaxRates, saves it and closes the popup. Each command catches its own exceptions,
 * shows the message and logs it through the audit client.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Globalisation;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using Infusion.BusinessUtilities;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for adding or editing a tax group
    /// </summary>
    public class AddEditTaxGroupViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddEditTaxGroupViewModel class. 
        /// </summary>
        public AddEditTaxGroupViewModel()
        {
            // Each command pairs a can-execute property with an execute method; only
            // DeleteCommand's guard depends on state, and the others always report true.
            SaveCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteSaveCommand,
                        x => ExecuteSaveCommand());

            AddCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteAddCommand,
                        x => ExecuteAddCommand());

            RefreshCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteRefreshCommand,
                        x => ExecuteRefreshCommand());

            DeleteCommand = new SimpleCommand<Object, Object>(
                        x => CanExecuteDeleteCommand,
                        x => ExecuteDeleteCommand());
        }
        #endregion

        #region SaveCommand

        private Boolean CanExecuteSaveCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        /// <summary>
        /// Replaces the group's link list wholesale instead of merging, so rates removed from
        /// TaxRates drop out of the group. For example, with rates 5 and 9 in TaxRates the group is
        /// saved with exactly two links, one for rate 5 and one for rate 9.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            try
            {
                // The wait cursor covers only the link rebuild and the save call, and it is
                // disposed before the popup closes.
                using (new WaitCursor())
                {
                    CurrentTaxGroup.TaxRates = new List<DOFinTaxGroupRate>();
                    foreach (DOFinTaxRate rate in TaxRates)
                    {
                        DOFinTaxGroupRate groupRate = new DOFinTaxGroupRate();
                        // Each link is stamped with the group ID as it stands before the save call
                        // below.
                        groupRate.TaxGroupID = CurrentTaxGroup.TaxGroupID;
                        groupRate.TaxRateID = rate.FinTaxRateID;
                        CurrentTaxGroup.TaxRates.Add(groupRate);
                    }
                    // The ID returned by SaveTaxGroup is written back onto the group, so later
                    // bindings and saves use it.
                    CurrentTaxGroup.TaxGroupID = CurrentClientHelper.ClientFinancial.SaveTaxGroup(CurrentTaxGroup);
                }
                // Passing true closes the popup with a positive result. This line is reached only
                // when the save did not throw, so after a failed save the popup stays open and the
                // error is shown.
                CloseActivePopUpCommand.Execute(true);
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                // Every catch block here passes the exception to CheckExceptionType with
                // GlobalException before showing it and logging it under EventCategory.CSM.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("SaveCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region AddCommand

        private Boolean CanExecuteAddCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> AddCommand { get; private set; }

        /// <summary>
        /// Opens a rate picker and adds the chosen rate unless a rate with the same FinTaxRateID is
        /// already listed. Cancelling or closing the dialog (result false or null) changes nothing.
        /// </summary>
        private void ExecuteAddCommand()
        {
            try
            {
                // Setting the property to null makes the lazy getter build a new
                // ManageTaxRatesViewModel on the next line, so each add starts from a fresh picker
                // rather than the previous selection.
                ManageTaxRatesVM = null;
                ManageTaxRatesVM.CurrentViewMode = ViewMode.AddNewMode;
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", ManageTaxRatesVM);
                if (result == true)
                {
                    // Duplicates are detected by FinTaxRateID, not by reference, so the same rate
                    // held as a different object is still rejected.
                    if (TaxRates.FirstOrDefault(x => x.FinTaxRateID == ManageTaxRatesVM.SelectedTaxRate.FinTaxRateID) == null)
                    {
                        TaxRates.Add(ManageTaxRatesVM.SelectedTaxRate);
                        // UpdateDisplay re-raises change notifications for both CurrentTaxGroup
                        // and TaxRates.
                        UpdateDisplay();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("AddCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region DeleteCommand

        /// <summary>
        /// Delete is enabled only while a row is selected. The rate is removed from TaxRates only,
        /// and the stored group is unchanged until SaveCommand runs.
        /// </summary>
        private Boolean CanExecuteDeleteCommand
        {
            get { return SelectedTaxRate != null; }
        }

        public SimpleCommand<Object, Object> DeleteCommand { get; private set; }

        private void ExecuteDeleteCommand()
        {
            try
            {
                // ObservableCollection.Remove matches by equality and returns false, without
                // throwing, if the item is absent.
                TaxRates.Remove(SelectedTaxRate);
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("DeleteCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region RefreshCommand

        private Boolean CanExecuteRefreshCommand
        {
            get { return true; }
        }

        public SimpleCommand<Object, Object> RefreshCommand { get; private set; }

        /// <summary>
        /// Refresh reloads nothing; it only re-raises the TaxRates change notification so bindings
        /// re-read the current in-memory list.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            try
            {
                NotifyPropertyChanged(_taxRatesEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError("RefreshCommand Error:" + ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.CSM);
            }
        }
        #endregion

        #region Data Members

        /// <summary>
        /// Gets or sets the CurrentTaxGroup property.  This observable property 
        /// indicates the CurrentTaxGroup to add or edit.
        /// </summary>
        private DOFinTaxGroup _currentTaxGroup;
        /// <summary>
        /// One cached PropertyChangedEventArgs instance is reused for every notification of this
        /// property.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentTaxGroupEventArgs = ObservableHelper.CreateArgs<AddEditTaxGroupViewModel>(x => x.CurrentTaxGroup);
        /// <summary>
        /// Reading before any assignment creates a new group through ClientFinancial.CreateTaxGroup
        /// and keeps it, so the view always has a group to bind to.
        /// </summary>
        public DOFinTaxGroup CurrentTaxGroup
        {
            get
            {
                if (_currentTaxGroup == null)
                    _currentTaxGroup = CurrentClientHelper.ClientFinancial.CreateTaxGroup();
                return _currentTaxGroup;
            }
            set
            {
                // Reassigning the same instance returns early, so the rate lookup below runs only
                // when a different group is set.
                if (_currentTaxGroup == value) return;
                _currentTaxGroup = value;
                this.NotifyPropertyChanged(_currentTaxGroupEventArgs);
                // A group with no links skips the lookup and raises no TaxRates notification.
                if (_currentTaxGroup.TaxRates.Count > 0)
                {
                    // Group links hold only rate IDs, so the full rate objects are found by
                    // matching each link's TaxRateID to a FinTaxRateID in the fetched list. For
                    // example, links 3 and 7 checked against a list holding only rate 3 add just
                    // rate 3.
                    List<DOFinTaxRate> taxRates = CurrentClientHelper.ClientFinancial.GetTaxRates(false);
                    foreach (DOFinTaxGroupRate groupRate in _currentTaxGroup.TaxRates)
                    {
                        DOFinTaxRate taxRate = taxRates.FirstOrDefault(x => x.FinTaxRateID == groupRate.TaxRateID);
                        if (taxRate != null)
                            TaxRates.Add(taxRate);
                    }
                    this.NotifyPropertyChanged(_taxRatesEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ManageTaxRatesVM property.  This observable property 
        /// indicates the ManageTaxRatesVM to add or edit.
        /// </summary>
        private ManageTaxRatesViewModel _manageTaxRatesVM;
        public static readonly PropertyChangedEventArgs _manageTaxRatesVMEventArgs = ObservableHelper.CreateArgs<AddEditTaxGroupViewModel>(x => x.ManageTaxRatesVM);
        /// <summary>
        /// Created lazily on first read; ExecuteAddCommand resets it to null to force a new
        /// instance.
        /// </summary>
        public ManageTaxRatesViewModel ManageTaxRatesVM
        {
            get
            {
                if (_manageTaxRatesVM == null)
                    _manageTaxRatesVM = new ManageTaxRatesViewModel();
                return _manageTaxRatesVM;
            }
            set
            {
                if (_manageTaxRatesVM == value) return;
                _manageTaxRatesVM = value;
                this.NotifyPropertyChanged(_manageTaxRatesVMEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the TaxRates property.  This observable property 
        /// indicates the TaxRates to add or edit.
        /// </summary>
        private ObservableCollection<DOFinTaxRate> _taxRates;
        public static readonly PropertyChangedEventArgs _taxRatesEventArgs = ObservableHelper.CreateArgs<AddEditTaxGroupViewModel>(x => x.TaxRates);
        /// <summary>
        /// Lazily created empty collection. The group setter and the add and delete commands all
        /// modify this same instance, and SaveCommand reads it to build the group's links.
        /// </summary>
        public ObservableCollection<DOFinTaxRate> TaxRates
        {
            get
            {
                if (_taxRates == null)
                    _taxRates = new ObservableCollection<DOFinTaxRate>();
                return _taxRates;
            }
            set
            {
                if (_taxRates == value) return;
                _taxRates = value;
                this.NotifyPropertyChanged(_taxRatesEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedTaxRate property.  This observable property 
        /// indicates the SelectedTaxRate to add or edit.
        /// </summary>
        private DOFinTaxRate _selectedTaxRate;
        public static readonly PropertyChangedEventArgs _selectedTaxRateEventArgs = ObservableHelper.CreateArgs<AddEditTaxGroupViewModel>(x => x.SelectedTaxRate);
        /// <summary>
        /// Holds the row chosen in the view; DeleteCommand removes this item and is disabled while
        /// it is null.
        /// </summary>
        public DOFinTaxRate SelectedTaxRate
        {
            get
            {
                return _selectedTaxRate;
            }
            set
            {
                if (_selectedTaxRate == value) return;
                _selectedTaxRate = value;
                this.NotifyPropertyChanged(_selectedTaxRateEventArgs);
            }
        }
        #endregion

        #region Overidden functions
        /// <summary>
        /// Override CurrentViewMode and set Display name if Add or Edit mode
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            // Only ViewMode.Add selects the add title; every other mode gets the edit title.
            set
            {
                // The base value is set first, so the comparison below reads the new mode through
                // the getter.
                base.CurrentViewMode = value;
                DisplayName = CurrentViewMode == ViewMode.Add ?
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.AddTaxGroup") :
                    GlobalisationHelper.GetResourceStringById(_globalEnglishDictionary, "LocalText.EditTaxGroup");
            }
            get { return base.CurrentViewMode; }
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Update all properties of this ViewModel with updated values
        /// </summary>
        private void UpdateDisplay()
        {
            // Raises notifications without changing any values, so views bound to the group or its
            // rate list re-read them.
            NotifyPropertyChanged(_currentTaxGroupEventArgs);
            NotifyPropertyChanged(_taxRatesEventArgs);
        }
        #endregion
    }
}
