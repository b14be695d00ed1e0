/*
 * Drives a screen that lists product pricing levels and lets the user add, edit or mark them
 * deleted through three commands. The list is loaded lazily by the PricingLevels getter from the
 * client lookup service. After each successful change the cached list is dropped, so the next read
 * fetches it again. Edit and Delete take a lock keyed by the DOProductPricingLevel type name and
 * the selected level's LookupID, and release it in a finally block. Each command passes any caught
 * exception through CheckExceptionType, then shows its message and logs it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.CommonUtilities;
using Cinch;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This view is used to manage product pricing levels
    /// </summary>
	public class ManageProductPricingLevelsViewModel : InfEditableValidatingViewModelBase
	{
		#region Member Variables

        /// <summary>
        /// The level the user picked; Edit and Delete are enabled only while it is non-null.
        /// </summary>
        private DOLookupExternal _selectedPricingLevel;
        /// <summary>
        /// Built once per class and reused for every change notification of SelectedPricingLevel.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedPricingLevelEventArgs = ObservableHelper.CreateArgs<ManageProductPricingLevelsViewModel>(x => x.SelectedPricingLevel);

        /// <summary>
        /// Cached list; null means not yet loaded or invalidated, and the PricingLevels getter
        /// refills it on the next read.
        /// </summary>
        private ObservableCollection<DOLookupExternal> _pricingLevels;
        public static readonly PropertyChangedEventArgs _pricingLevelsEventArgs = ObservableHelper.CreateArgs<ManageProductPricingLevelsViewModel>(x => x.PricingLevels);

        /// <summary>
        /// Holds the dialog view model of the most recent Edit so views can bind to it; Add uses a
        /// separate local EnterDescriptionViewModel instead.
        /// </summary>
        private AddEditProductPriceLevelViewModel _addEditProductPricingLevelVM;
        public static readonly PropertyChangedEventArgs _addEditProductPricingLevelVMEventArgs = ObservableHelper.CreateArgs<ManageProductPricingLevelsViewModel>(x => x.AddEditProductPricingLevelVM);

		#endregion Member Variables

		#region Constructor

		/// <summary>
		/// Wires the three commands to their CanExecute properties and handlers; each handler
		/// ignores the command parameter.
		/// </summary>
		public ManageProductPricingLevelsViewModel()
		{
			this.AddCommand = new SimpleCommand<object, object>(x => this.CanExecuteAddCommand, x => this.ExecuteAddCommand());
			this.EditCommand = new SimpleCommand<object, object>(x => this.CanExecuteEditCommand, x => this.ExecuteEditCommand());
            this.DeleteCommand = new SimpleCommand<object, object>(x => this.CanExecuteDeleteCommand, x => this.ExecuteDeleteCommand());
		}

		#endregion Constructor

		#region AddCommand

		/// <summary>
		/// Adding needs no selection, so Add is always enabled.
		/// </summary>
		private Boolean CanExecuteAddCommand
		{
			get
			{
				return true;
			}
		}

		public SimpleCommand<Object, Object> AddCommand { get; private set; }

		/// <summary>
		/// Shows a description-entry dialog in add mode and saves the entered text as a new
		/// ProductPricingLevel lookup only when the dialog returns true. A null or false result
		/// saves nothing. Unlike Edit and Delete, no lock is taken here.
		/// </summary>
		private void ExecuteAddCommand()
		{
			try
            {
                EnterDescriptionViewModel addEditEnterDescriptionVM = new EnterDescriptionViewModel();
                addEditEnterDescriptionVM.CurrentViewMode = ViewMode.AddNewItem;
                addEditEnterDescriptionVM.DisplayName = "Add Product Pricing Level";
                Boolean? showOK = _uiVisualizerService.ShowDialog("Common.GenericWindow", addEditEnterDescriptionVM);

                //If the window was displayed and OK was pressed then save and reload the pricing levels
                if ((showOK.HasValue) && (showOK.Value))
                {
                    // The new lookup is saved from the description's DataValue, not from the
                    // dialog view model itself.
                    CurrentClientHelper.ClientLookup.SaveLookupExternalNew(addEditEnterDescriptionVM.Description.DataValue, LookupExternal.ProductPricingLevel);
                    // Clearing the field and raising the change makes bound views re-read
                    // PricingLevels. Its getter then reloads the list from the lookup service, so
                    // the new level appears.
                    _pricingLevels = null;
                    NotifyPropertyChanged(_pricingLevelsEventArgs);
                }
            }
            catch (Exception exc)
            {
                // A failure in the dialog or the save lands here. The exception goes through
                // CheckExceptionType with GlobalException, then its message is shown and it is
                // logged under the General category. Edit and Delete handle errors the same way.
                ExceptionHelper.CheckExceptionType(exc, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.General);
            }
        }

		#endregion AddCommand

		#region EditCommand

		/// <summary>
		/// Editing needs a selected level, so the command's enabled state follows
		/// SelectedPricingLevel.
		/// </summary>
		private Boolean CanExecuteEditCommand
		{
			get
			{
				return SelectedPricingLevel != null;
			}
		}

		public SimpleCommand<Object, Object> EditCommand { get; private set; }

		/// <summary>
		/// Locks the selected level, edits it in an AddEditProductPriceLevelViewModel dialog and
		/// saves it on OK. If the lock call returns anything but true, the method does nothing and
		/// shows no message.
		/// </summary>
		private void ExecuteEditCommand()
		{
			try
			{
                // The lock key is the DOProductPricingLevel type name plus LookupID; the release
                // in the finally block must use the same pair.
                if (CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductPricingLevel).ToString(), SelectedPricingLevel.LookupID, false) == true)
                {
                    try
                    {
                        AddEditProductPricingLevelVM = new AddEditProductPriceLevelViewModel();
                        // The dialog is handed the selected object, and on OK whatever
                        // CurrentPricingLevel then holds is what gets saved.
                        AddEditProductPricingLevelVM.CurrentPricingLevel = SelectedPricingLevel;

                        Boolean? showOK = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddEditProductPricingLevelVM);

                        if ((showOK.HasValue) && (showOK.Value))
                        {
                            CurrentClientHelper.ClientLookup.SaveLookupExternal(AddEditProductPricingLevelVM.CurrentPricingLevel, LookupExternal.ProductPricingLevel);
                            _pricingLevels = null;
                            NotifyPropertyChanged(_pricingLevelsEventArgs);
                        }
                    }
                    finally
                    {
                        // Runs whether the dialog is cancelled, the save throws or everything
                        // succeeds, so the lock taken above is released on every path out of the
                        // try.
                        CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductPricingLevel).ToString(), SelectedPricingLevel.LookupID);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.General);
            }
        }

		#endregion EditCommand

        #region DeleteCommand

        /// <summary>
        /// Same rule as Edit: enabled only while a level is selected.
        /// </summary>
        private Boolean CanExecuteDeleteCommand
        {
            get
            {
                return SelectedPricingLevel != null;
            }
        }

        public SimpleCommand<Object, Object> DeleteCommand { get; private set; }

        /// <summary>
        /// Asks for Yes/No confirmation, then locks the level, sets IsDeleted and saves it through
        /// the same SaveLookupExternal call that Edit uses. The record is therefore marked rather
        /// than removed here. Unlike Edit, a failed lock shows an error message.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                var userResponse = _messageBoxService.ShowYesNo(string.Format("Really delete pricing level {0}?", SelectedPricingLevel.Description), CustomDialogIcons.Question);
                if (userResponse == CustomDialogResults.Yes)
                {
                    if (CurrentClientHelper.ClientAudit.AcquireLockByType1(typeof(DOProductPricingLevel).ToString(), SelectedPricingLevel.LookupID, false) == true)
                    {
                        try
                        {
                            // The flag is set on the selected object before saving; the reload
                            // below then replaces the list with a freshly fetched one.
                            SelectedPricingLevel.IsDeleted = true;
                            CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedPricingLevel, LookupExternal.ProductPricingLevel);
                            _pricingLevels = null;
                            NotifyPropertyChanged(_pricingLevelsEventArgs);
                        }
                        finally
                        {
                            CurrentClientHelper.ClientAudit.ReleaseLockByType1(typeof(DOProductPricingLevel).ToString(), SelectedPricingLevel.LookupID);
                        }
                    }
                    else
                    {
                        _messageBoxService.ShowError("Could not lock price level for deleting");
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, EventCategory.General);
            }
        }

        #endregion DeleteCommand

		#region Public Properties

        /// <summary>
        /// Setting the same reference again returns early, so no notification is raised.
        /// </summary>
        public DOLookupExternal SelectedPricingLevel
        {
            get
            {
                return _selectedPricingLevel;
            }
            set
            {
                if (_selectedPricingLevel == value)
                {
                    return;
                }

                _selectedPricingLevel = value;
                NotifyPropertyChanged(_selectedPricingLevelEventArgs);
            }
        }

        /// <summary>
        /// This property holds the collection of Pricing Levels
        /// </summary>
        public ObservableCollection<DOLookupExternal> PricingLevels
        {
            // Lazy load: each reload wraps the list returned by GetLookupExternalsCached in a new
            // ObservableCollection.
            get
            {
                //If it is null then populate it
                if (_pricingLevels == null)
                {
                    List<DOLookupExternal> refreshedPricingLevels = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.ProductPricingLevel, true);
                    _pricingLevels = new ObservableCollection<DOLookupExternal>(refreshedPricingLevels);
                }
                return _pricingLevels;
            }
            // Assigning through the setter notifies bound views, whereas the commands clear the
            // field directly and raise the notification themselves.
            set
            {
                if (_pricingLevels == value)
                {
                    return;
                }

                _pricingLevels = value;
                NotifyPropertyChanged(_pricingLevelsEventArgs);
            }
        }

        /// <summary>
        /// Bindable handle to the current edit dialog's view model; replaced on each Edit and not
        /// cleared afterwards.
        /// </summary>
        public AddEditProductPriceLevelViewModel AddEditProductPricingLevelVM
        {
            get
            {
                return _addEditProductPricingLevelVM;
            }
            set
            {
                if (_addEditProductPricingLevelVM == value)
                {
                    return;
                }

                _addEditProductPricingLevelVM = value;
                NotifyPropertyChanged(_addEditProductPricingLevelVMEventArgs);
            }
        }

		#endregion Public Properties
	}
}
