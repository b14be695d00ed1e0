/*
 * A two-level admin screen for banking groups and the banking methods under each group. The
 * BankingGroups getter loads the groups on first read and selects the first one. Selecting a group
 * reloads BankingMethods with that group's children, and that in turn selects the first method, so
 * one selection change flows down both levels. The add and edit commands open a description dialog
 * with an emptiness rule and a uniqueness rule, save through CurrentClientHelper.ClientLookup,
 * then swap the saved item into the bound collection and select it. Every command handler catches
 * exceptions, shows the message and logs it under the administration category.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;

#endregion

namespace Infusion.ViewModels
{
    public class ManageBankingGroupsViewModel : InfViewModelBase
    {
        #region Properties

        /// <summary>
        /// Stays null until the first read of BankingGroups, which fills it from the cached lookup
        /// list.
        /// </summary>
        private ObservableCollection<DOLookupExternal> _bankingGroups;

        /// <summary>
        /// Built once per class and reused on every change notification for BankingGroups, so no
        /// new event args are allocated per change.
        /// </summary>
        public static readonly PropertyChangedEventArgs _bankingGroupsEventArgs =
            InfObservableHelper.CreateArgs<ManageBankingGroupsViewModel>(x => x.BankingGroups);

        public ObservableCollection<DOLookupExternal> BankingGroups
        {
            get
            {
                // The first read fetches the groups. Later reads return the same collection, so
                // additions and removals made by the commands are what the view sees.
                if (_bankingGroups == null)
                {
                    _bankingGroups =
                        new ObservableCollection<DOLookupExternal>(
                            CurrentClientHelper.ClientLookup.GetLookupExternalsCached(
                                LookupExternal.BankingGroupings, false));
                    // This assignment goes through the SelectedBankingGroup setter, so the first
                    // read of the groups also loads the first group's methods and selects its
                    // first method. An empty lookup list gives null here, and nothing further is
                    // loaded.
                    SelectedBankingGroup = _bankingGroups.FirstOrDefault();
                }

                return _bankingGroups;
            }
            set
            {
                // The comparison is by reference, so assigning the same collection again raises no
                // notification.
                if (_bankingGroups == value)
                {
                    return;
                }

                _bankingGroups = value;

                NotifyPropertyChanged(_bankingGroupsEventArgs);
            }
        }

        private DOLookupExternal _selectedBankingGroup;

        public static readonly PropertyChangedEventArgs _selectedBankingGroupEventArgs =
            InfObservableHelper.CreateArgs<ManageBankingGroupsViewModel>(x => x.SelectedBankingGroup);

        public DOLookupExternal SelectedBankingGroup
        {
            get { return _selectedBankingGroup; }
            set
            {
                // Reference comparison: re-selecting the same object returns early and does not
                // reload its methods.
                if (_selectedBankingGroup == value)
                {
                    return;
                }

                _selectedBankingGroup = value;

                NotifyPropertyChanged(_selectedBankingGroupEventArgs);

                // Setting the selection to null raises the notification but leaves BankingMethods
                // holding the previous group's methods.
                if (_selectedBankingGroup != null)
                {
                    using (new WaitCursor())
                    {
                        // Fetches only the methods whose parent is the selected group's LookupID,
                        // inside a WaitCursor scope. Assigning BankingMethods then selects that
                        // list's first method through its own setter.
                        BankingMethods =
                            new ObservableCollection<DOLookupExternal>(
                                CurrentClientHelper.ClientLookup.GetLookupExternalsCachedByParentID(
                                    LookupExternal.BankingMethods, false,
                                    SelectedBankingGroup.LookupID));
                    }
                }
            }
        }

        private ObservableCollection<DOLookupExternal> _bankingMethods;

        public static readonly PropertyChangedEventArgs _bankingMethodsEventArgs =
            InfObservableHelper.CreateArgs<ManageBankingGroupsViewModel>(x => x.BankingMethods);

        public ObservableCollection<DOLookupExternal> BankingMethods
        {
            get { return _bankingMethods; }
            set
            {
                if (_bankingMethods == value)
                {
                    return;
                }

                _bankingMethods = value;

                // The first method is selected before the BankingMethods notification is raised.
                // An empty list gives a null selection, which disables the edit and delete method
                // commands. Assigning null skips this, so the previous method stays selected.
                if (_bankingMethods != null)
                {
                    SelectedBankingMethod = _bankingMethods.FirstOrDefault();
                }

                NotifyPropertyChanged(_bankingMethodsEventArgs);
            }
        }

        private DOLookupExternal _selectedBankingMethod;

        public static readonly PropertyChangedEventArgs _selectedBankingMethodEventArgs =
            InfObservableHelper.CreateArgs<ManageBankingGroupsViewModel>(x => x.SelectedBankingMethod);

        public DOLookupExternal SelectedBankingMethod
        {
            get { return _selectedBankingMethod; }
            set
            {
                if (_selectedBankingMethod == value)
                {
                    return;
                }

                _selectedBankingMethod = value;

                NotifyPropertyChanged(_selectedBankingMethodEventArgs);
            }
        }

        #endregion

        #region Constructor

        public ManageBankingGroupsViewModel()
        {
            // The command parameter is ignored by every command. Each command reads the current
            // selections directly, and the edit and delete commands are enabled only while their
            // selection is non-null.
            AddGroupCommand = new SimpleCommand<object, object>(x => CanExecuteAddGroupCommand, x => ExecuteAddGroupCommand());
            EditGroupCommand = new SimpleCommand<object, object>(x => CanExecuteEditGroupCommand, x => ExecuteEditGroupCommand());
            DeleteGroupCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteGroupCommand, x => ExecuteDeleteGroupCommand());      
            AddMethodCommand = new SimpleCommand<object, object>(x => CanExecuteAddMethodCommand, x => ExecuteAddMethodCommand());
            EditMethodCommand = new SimpleCommand<object, object>(x => CanExecuteEditMethodCommand, x => ExecuteEditMethodCommand());
            DeleteMethodCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteMethodCommand, x => ExecuteDeleteMethodCommand());
        }

        #endregion

        #region Group Commands

        private bool CanExecuteAddGroupCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddGroupCommand { get; private set; }

        private void ExecuteAddGroupCommand()
        {
            try
            {
                var vmEnterDescription = new EnterDescriptionViewModel();

                vmEnterDescription.DisplayName = "Enter Banking Group";

                // With Cinch's SimpleRule, the delegate returns true when the rule is broken. Here
                // that happens when the text is null or empty, even though the local is named
                // valid.
                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The group name cannot be empty.", domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        valid = string.IsNullOrEmpty(result.DataValue);

                        return valid;
                    }));

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The group name must be unique.", domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        // Whitespace-only or missing text skips the lookup, so this rule does not
                        // fire for it.
                        if (result != null && !string.IsNullOrWhiteSpace(result.DataValue))
                        {
                            // The comparison is case- and whitespace-insensitive, so " cash "
                            // clashes with an existing "CASH". Every loaded group is checked,
                            // because nothing is being edited.
                            valid = BankingGroups.Any(x => x.Description.Trim().ToUpper() == result.DataValue.Trim().ToUpper());
                        }

                        return valid;
                    }));


                var showResult = _uiVisualizerService.ShowDialog("Common.GenericWindow",
                    vmEnterDescription);

                // ShowDialog returns a nullable bool. Only an explicit true commits; false or null
                // leaves everything unchanged.
                if (showResult.HasValue && showResult.Value)
                {
                    // The save returns the new group object, which is appended to the list and
                    // selected. Selecting it loads that group's methods, which replaces
                    // BankingMethods.
                    var result = CurrentClientHelper.ClientLookup.SaveLookupExternalNew(vmEnterDescription.Description.DataValue, LookupExternal.BankingGroupings);

                    BankingGroups.Add(result);

                    SelectedBankingGroup = result;
                }
            }
            catch (Exception ex)
            {
                // Any failure in this handler goes through CheckExceptionType, then its message is
                // shown and the exception is logged, so a failed save leaves the collections as
                // they were before the save call.
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        private bool CanExecuteEditGroupCommand
        {
            get { return SelectedBankingGroup != null; }
        }

        public SimpleCommand<object, object> EditGroupCommand { get; private set; }

        private void ExecuteEditGroupCommand()
        {
            try
            {
                var vmEnterDescription = new EnterDescriptionViewModel();

                vmEnterDescription.DisplayName = "Enter Banking Group";

                // Pre-fills the dialog with the current name so the user edits it rather than
                // retyping it.
                vmEnterDescription.Description.DataValue = SelectedBankingGroup.Description;

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The group name cannot be empty.", 
                    domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        valid = string.IsNullOrEmpty(result.DataValue);

                        return valid;
                    }));

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The group name must be unique.", 
                        domainObject =>
                        {
                            var result = (DataWrapper<string>) domainObject;
                            var valid = false;

                            // The selection is checked because the rule runs on every text change
                            // while the dialog is open.
                            if (result != null && !string.IsNullOrWhiteSpace(result.DataValue) && SelectedBankingGroup != null)
                            {
                                // The group being edited is excluded by LookupID, so keeping its
                                // own name, or only changing its case, does not count as a
                                // duplicate.
                                valid = BankingGroups.Any(x => x.Description.Trim().ToUpper() == result.DataValue.Trim().ToUpper() &&
                                                               x.LookupID != SelectedBankingGroup.LookupID);
                            }

                            return valid;
                        }));


                var showResult = _uiVisualizerService.ShowDialog("Common.GenericWindow",
                    vmEnterDescription);

                if (showResult.HasValue && showResult.Value)
                {
                    // The description is written onto the selected object before saving, so that
                    // object holds the new name even if the save then throws.
                    SelectedBankingGroup.Description = vmEnterDescription.Description.DataValue;

                    var result = CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedBankingGroup, LookupExternal.BankingGroupings);

                    // The saved object replaces the old one at the same position, which keeps the
                    // list order. Selecting the result reloads its methods when it is a different
                    // object from the one removed.
                    var preSelectedIndex = BankingGroups.IndexOf(SelectedBankingGroup);
                    BankingGroups.Remove(_selectedBankingGroup);
                    BankingGroups.Insert(preSelectedIndex, result);
                    SelectedBankingGroup = result;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        private bool CanExecuteDeleteGroupCommand
        {
            get { return SelectedBankingGroup != null; }
        }

        public SimpleCommand<object, object> DeleteGroupCommand { get; private set; }

        private void ExecuteDeleteGroupCommand()
        {
            try
            {
                // BankingMethods holds the selected group's children, because the selection setter
                // reloads it. A group with any methods cannot be deleted until they are removed
                // first.
                if (BankingMethods != null && BankingMethods.Count > 0)
                {
                    _messageBoxService.ShowWarning("There are methods assigned to this group, please delete this first.");
                }
                else if (_messageBoxService.ShowYesNo(string.Format("Are you sure you wish to delete the banking group '{0}'?", SelectedBankingGroup.Description), CustomDialogIcons.Question) ==  CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientLookup.DeleteLookupExternalByLookupID(SelectedBankingGroup.LookupID);
                    // The index is taken before removal. If a later item remains, it shifts into
                    // this slot; if the last item was deleted, the selection steps back one.
                    // Example: with three groups, deleting index 2 leaves a count of 2, so the
                    // index drops to 1.
                    var preSelectedIndex = BankingGroups.IndexOf(SelectedBankingGroup);
                    BankingGroups.Remove(SelectedBankingGroup);

                    // When the last remaining group is deleted, this block is skipped and
                    // SelectedBankingGroup keeps its previous value.
                    if (BankingGroups.Count > 0)
                    {
                        if (preSelectedIndex == BankingGroups.Count)
                        {
                            preSelectedIndex--;
                        }

                        SelectedBankingGroup = BankingGroups[preSelectedIndex];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        #endregion

        #region Method Commands

        private bool CanExecuteAddMethodCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddMethodCommand { get; private set; }

        private void ExecuteAddMethodCommand()
        {
            try
            {
                var vmEnterDescription = new EnterDescriptionViewModel();

                vmEnterDescription.DisplayName = "Enter Banking Method";

                // The method rules mirror the group rules. Uniqueness is checked against
                // BankingMethods, which holds only the selected group's methods, so the same
                // method name can exist under different groups.
                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The method name cannot be empty.", domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        valid = string.IsNullOrEmpty(result.DataValue);

                        return valid;
                    }));

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The method name must be unique.", domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        if (result != null && !string.IsNullOrWhiteSpace(result.DataValue))
                        {
                            valid = BankingMethods.Any(x => x.Description.Trim().ToUpper() == result.DataValue.Trim().ToUpper());
                        }

                        return valid;
                    }));


                var showResult = _uiVisualizerService.ShowDialog("Common.GenericWindow",
                    vmEnterDescription);

                if (showResult.HasValue && showResult.Value)
                {
                    // The method is created locally, named from the dialog and tied to the
                    // selected group through ParentID before it is saved. The local object, not
                    // the save's return value, is what gets added and selected.
                    var bankingMethod = CurrentClientHelper.ClientLookup.CreateLookupExternal(LookupExternal.BankingMethods);
                    bankingMethod.Description = vmEnterDescription.Description.DataValue;
                    bankingMethod.ParentID = SelectedBankingGroup.LookupID;

                    CurrentClientHelper.ClientLookup.SaveLookupExternal(bankingMethod, LookupExternal.BankingMethods);

                    // Adding to the bound collection shows the new method immediately, without
                    // reloading the group.
                    BankingMethods.Add(bankingMethod);

                    SelectedBankingMethod = bankingMethod;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        private bool CanExecuteEditMethodCommand
        {
            get { return SelectedBankingMethod != null; }
        }

        public SimpleCommand<object, object> EditMethodCommand { get; private set; }

        private void ExecuteEditMethodCommand()
        {
            try
            {
                var vmEnterDescription = new EnterDescriptionViewModel();

                vmEnterDescription.DisplayName = "Enter Banking Method";

                vmEnterDescription.Description.DataValue = SelectedBankingMethod.Description;

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The method name cannot be empty.",
                    domainObject =>
                    {
                        var result = (DataWrapper<string>) domainObject;
                        var valid = false;

                        valid = string.IsNullOrEmpty(result.DataValue);

                        return valid;
                    }));

                vmEnterDescription.Description.AddRule(
                    new SimpleRule("DataValue", "The method name must be unique.", 
                        domainObject =>
                        {
                            var result = (DataWrapper<string>) domainObject;
                            var valid = false;

                            // As with groups, the edited method is excluded by LookupID so that an
                            // unchanged name passes.
                            if (result != null && !string.IsNullOrWhiteSpace(result.DataValue) && SelectedBankingMethod != null)
                            {
                                valid = BankingMethods.Any(x => x.Description.Trim().ToUpper() == result.DataValue.Trim().ToUpper() &&
                                                                x.LookupID != SelectedBankingMethod.LookupID);
                            }

                            return valid;
                        }));


                var showResult = _uiVisualizerService.ShowDialog("Common.GenericWindow",
                    vmEnterDescription);

                if (showResult.HasValue && showResult.Value)
                {
                    // Same replace-at-index pattern as group editing: the saved result takes the
                    // old object's slot and becomes the selection.
                    SelectedBankingMethod.Description = vmEnterDescription.Description.DataValue;

                    var result = CurrentClientHelper.ClientLookup.SaveLookupExternal(SelectedBankingMethod, LookupExternal.BankingMethods);

                    var preSelectedIndex = BankingMethods.IndexOf(SelectedBankingMethod);
                    BankingMethods.Remove(_selectedBankingMethod);
                    BankingMethods.Insert(preSelectedIndex, result);
                    SelectedBankingMethod = result;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        private bool CanExecuteDeleteMethodCommand
        {
            get { return SelectedBankingMethod != null; }
        }

        public SimpleCommand<object, object> DeleteMethodCommand { get; private set; }

        private void ExecuteDeleteMethodCommand()
        {
            try
            {
                // The handler only checks the selected method: a reserved method (IsSystem)
                // produces an information message. No lookup call or collection change happens
                // here.
                if (SelectedBankingMethod != null)
                {
                    if (SelectedBankingMethod.IsSystem)
                    {
                        _messageBoxService.ShowInformation("This method is reserved and cannot be deleted.");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.AdministrationScreen);
            }
        }

        #endregion
    }
}
