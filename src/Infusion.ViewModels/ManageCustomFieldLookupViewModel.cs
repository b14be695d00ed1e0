/*
 * Lets a user maintain the list of lookup values for one custom field. The field stores these
 * values as a single comma-separated string. Setting CustomField splits that string into the
 * observable LookupValues list that the view binds to. The add, edit and delete commands open
 * dialogs, change the list, and then join it back into CustomField.LookupValues straight away, so
 * the two stay in step after every change. SelectedItem controls whether edit and delete are
 * enabled. CustomField must be assigned before any command runs, because each handler reads
 * LookupValues or writes into CustomField.
 */
namespace Infusion.ViewModels
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Cinch;

    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.ViewModels.Helpers;

    using MEFedMVVM.ViewModelLocator;

    #endregion

    /// <summary>
    /// The ViewModel for adding/editing lookup values for
    /// Custom Field data
    /// </summary>
    [ExportViewModel("ManageCustomFieldLookupViewModel", true)]
    public class ManageCustomFieldLookupViewModel : InfEditableValidatingViewModelBase
    {
        #region Member variables

        /// <summary>
        /// Backing field for the custom field property.
        /// </summary>
        private DOCustomField _customField;

        /// <summary>
        /// Backing field for the lookup values property.
        /// </summary>
        private ObservableCollectionWrapper<string> _lookupValues;

        /// <summary>
        /// The _selected item
        /// </summary>
        private string _selectedItem = string.Empty;
        #endregion

        #region Constructors

        /// Default Constructor.
        /// </summary>
        public ManageCustomFieldLookupViewModel()
        {
            // Each command pairs an enablement predicate with a handler. SimpleCommand reads the
            // predicate when the view asks CanExecute, so edit and delete follow SelectedItem
            // while add, OK and select stay enabled.
            OKCommand =
                new SimpleCommand<object, object>(
                    x => this.CanExecuteOKCommand, this.ExecuteOKCommand);

            AddValueCommand =
            new SimpleCommand<object, object>(
                   x => this.CanExecuteAddValueCommand,
                this.ExecuteAddValueCommand);

            EditValueCommand =
            new SimpleCommand<object, object>(
                   x => this.CanExecuteEditValueCommand,
                this.ExecuteEditValueCommand);

            DeleteValueCommand =
            new SimpleCommand<object, object>(
                   x => this.CanExecuteDeleteValueCommand,
                this.ExecuteDeleteValueCommand);

            SelectValueCommand =
            new SimpleCommand<object, object>(
                x => this.CanExecuteSelectValueCommand,
                this.ExecuteSelectValueCommand);

            DisplayName = "Manage Custom Fields";
        }

        #endregion

        #region ICommands

        #region OK Command

        /// Gets a value indicating whether can execute ok command.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        /// Gets the ok command.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// Executes the ok command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteOKCommand(object args)
        {
            try
            {
                // Closes the popup with a true result. Each add, edit or delete has already
                // written into CustomField, so OK makes no change of its own.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // Every handler in this class uses the same catch pattern: the helper checks the
                // exception against GlobalException, it is logged to the client audit under the
                // User category, and its message is shown in a message box.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region AddValue Command

        /// Gets a value indicating whether can execute add value command.
        /// </summary>
        private bool CanExecuteAddValueCommand
        {
            get
            {
                return true;
            }
        }

        /// Gets the add value command.
        /// </summary>
        public SimpleCommand<object, object> AddValueCommand { get; private set; }

        /// <summary>
        /// Executes the add value command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteAddValueCommand(object args)
        {
            try
            {
                // A new dialog view model is created on each call, so no text carries over from an
                // earlier add.
                var enterDescriptionVM = new EnterDescriptionViewModel();

                enterDescriptionVM.DisplayName = "Description";
                // ShowDialog blocks until the window closes. A null or false result, such as
                // cancel or close, leaves both the list and the field unchanged.
                bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDescriptionVM);

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    // The new value is appended at the end, and nothing stops an empty or
                    // duplicate entry from being added.
                    LookupValues.Add(enterDescriptionVM.Description.DataValue);
                    // Writes the comma-joined list back right away; for example, list a, b plus c
                    // is stored as "a,b,c". A value that itself contains a comma comes back as
                    // separate items the next time CustomField is set, because the setter splits
                    // on every comma.
                    CustomField.LookupValues = string.Join(",", LookupValues.ToArray());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError("AddValueCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region EditValue Command

        /// Gets a value indicating whether can execute edit value command.
        /// </summary>
        private bool CanExecuteEditValueCommand
        {
            get
            {
                // The SelectedItem getter maps null to empty, so comparing with string.Empty is
                // enough to disable edit when nothing is selected.
                return this.SelectedItem != string.Empty;
            }
        }

        /// Gets the edit value command.
        /// </summary>
        public SimpleCommand<object, object> EditValueCommand { get; private set; }

        /// <summary>
        /// Executes the edit value command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteEditValueCommand(object args)
        {
            try
            {
                var enterDescriptionVM = new EnterDescriptionViewModel();
                // Prefills the dialog with the current text so the user changes it rather than
                // retyping it.
                enterDescriptionVM.Description.DataValue = SelectedItem;
                enterDescriptionVM.DisplayName = "Description";

                bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDescriptionVM);

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    // IndexOf returns the first match, so with duplicate values the first copy is
                    // the one removed.
                    int itemIndex = LookupValues.IndexOf(SelectedItem);
                    LookupValues.RemoveAt(itemIndex);
                    
                    // The edited value goes to the end of the list, not back into its old slot.
                    // For example, editing b to x in a, b, c gives a, c, x, stored as "a,c,x".
                    LookupValues.Add(enterDescriptionVM.Description.DataValue);
                    
                    CustomField.LookupValues = string.Join(",", LookupValues.ToArray());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError("EditValueCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region DeleteValue Command

        /// <summary>
        /// Gets a value indicating whether can delete value command.
        /// </summary>
        private bool CanExecuteDeleteValueCommand
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedItem);
            }
        }

        /// <summary>
        /// Gets the delete value command.
        /// </summary>
        public SimpleCommand<object, object> DeleteValueCommand { get; private set; }

        /// <summary>
        /// Executes the delete value command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteDeleteValueCommand(object args)
        {
            try
            {
                // Nothing is removed unless the user answers Yes.
                var dialogResult = _messageBoxService.ShowYesNo("Are you sure you wish to delete the selected lookup value?", CustomDialogIcons.Question);

                if (dialogResult == CustomDialogResults.Yes)
                {
                    // The removed position is kept so the next selection can be chosen from it.
                    int itemIndex = LookupValues.IndexOf(SelectedItem);
                    LookupValues.RemoveAt(itemIndex);
                    CustomField.LookupValues = string.Join(",", LookupValues.ToArray());

                    // Keeps something selected after a delete: the item that slid into the removed
                    // slot, or the new last item if the last one was removed. For example,
                    // deleting c (index 2) from a, b, c leaves a count of 2, so index 2 is past
                    // the end and b is selected; deleting a (index 0) selects b. When the list
                    // becomes empty, this method leaves SelectedItem holding the deleted text.
                    if (LookupValues.Count > 0)
                    {
                        if (itemIndex > LookupValues.Count - 1)
                        {
                            SelectedItem = LookupValues[itemIndex - 1];
                        }
                        else
                        {
                            SelectedItem = LookupValues[itemIndex];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region SelectValue Command

        /// <summary>
        /// Gets a value indicating whether can execute select value command.
        /// </summary>
        private bool CanExecuteSelectValueCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the select value command.
        /// </summary>
        public SimpleCommand<object, object> SelectValueCommand { get; private set; }

        /// <summary>
        /// Executes the select value command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteSelectValueCommand(object args)
        {
            try
            {
                // Selects the first value so edit and delete become available. An empty list
                // leaves the selection as it was.
                if (LookupValues.Count > 0)
                {
                    SelectedItem = LookupValues[0];
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Change event to denote changes in the DOCustomField object
        /// </summary>
        public static readonly PropertyChangedEventArgs _customFieldEventArgs =
        ObservableHelper.CreateArgs<ManageCustomFieldViewModel>(x => x.CustomField);

        /// Gets or sets the custom field.
        /// </summary>
        public DOCustomField CustomField
        {
            get
            {
                return _customField;
            }

            set
            {
                // This is a reference check, so assigning the same object again does not rebuild
                // the list.
                if (_customField == value)
                {
                    return;
                }

                _customField = value;

                var values = new List<string>();
                // A null, empty or whitespace string gives an empty list rather than one blank
                // entry. Otherwise each comma-separated part becomes an item with no trimming, so
                // "a, b" yields "a" and " b".
                if (!string.IsNullOrWhiteSpace(_customField.LookupValues))
                {
                    values.AddRange(_customField.LookupValues.Split(','));
                }

                // Replaces the collection as a whole, which raises the LookupValues change notice
                // so bound lists show the new items.
                LookupValues = new ObservableCollectionWrapper<string>(values);

                this.NotifyPropertyChanged(_customFieldEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _lookupValuesEventArgs =
           ObservableHelper.CreateArgs<ManageCustomFieldLookupViewModel>(x => x.LookupValues);
        /// <summary>
        /// Gets or sets the lookup values.
        /// </summary>
        public ObservableCollectionWrapper<string> LookupValues
        {
            get
            {
                return _lookupValues;
            }

            set
            {
                if (_lookupValues == value)
                {
                    return;
                }

                _lookupValues = value;

                this.NotifyPropertyChanged(_lookupValuesEventArgs);
            }
        }

        /// <summary>
        /// Change event to denote changes to the selected item.
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedItemEventArgs =
            ObservableHelper.CreateArgs<ManageCustomFieldLookupViewModel>(x => x.SelectedItem);

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                // Null is turned into empty on read, so the edit and delete predicates never see
                // null even if the view writes null through the setter.
                if (_selectedItem == null)
                {
                    _selectedItem = string.Empty;
                }

                return _selectedItem;
            }

            set
            {
                // Setting the same text again raises no change notice.
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;
                this.NotifyPropertyChanged(_selectedItemEventArgs);
            }
        }
        #endregion

        #region ValidatingViewModelBase overrides
        /// <summary>
        /// Gets IsValid
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return base.IsValid;
            }
        }

        #endregion
    }
}
