/*
 * Edits one custom field's display name, type and show-on-lists flag, and checks the name against
 * the other fields in CustomFields. The display name is held in a DataWrapper that carries a
 * uniqueness rule, while a rule on the view model itself checks that the name is not empty. OK is
 * enabled only when both rules pass, and it then copies the text into CustomField. Setting
 * CustomField loads its name into the wrapper, and FieldType reads and writes through CustomField,
 * so CustomField must be set first. Lookup values are edited elsewhere: the manage command sends
 * the field out as a mediator message.
 */
namespace Infusion.ViewModels
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Cinch;

    using Infusion.CommonUtilities;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects;
    using Infusion.ViewModels.Helpers;

    using MEFedMVVM.ViewModelLocator;

    using System.Windows;

    #endregion

    /// <summary>
    /// The ViewModel for the 
    /// Custom Field data
    /// </summary>
    [ExportViewModel("ManageCustomFieldViewModel", true)]
    public class ManageCustomFieldViewModel : InfEditableValidatingViewModelBase
    {
        #region Member variables

        #region Rules

        /// <summary>
        /// Both rules are shared by all instances and built in the static constructor. Their
        /// delegates return true when the rule is broken, and the OK check negates the result
        /// accordingly.
        /// </summary>
        private static SimpleRule _fieldNameRule = null;
        private static SimpleRule _fieldNameUniqueRule = null;

        #endregion

        /// <summary>
        /// The _cached list of data wrappers
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        #endregion


        #region Construction
        /// <summary>
        /// Static Constructor
        /// </summary>
        static ManageCustomFieldViewModel()
        {
            //Setup rule.
            _fieldNameUniqueRule = new SimpleRule(
                "DataValue",
                "Field name must be unique.",
                domainObject =>
                {
                    // This rule is attached to the FieldDisplayName wrapper, so domainObject is
                    // that wrapper, and its parent view model supplies the other fields to compare
                    // against.
                    var tb = (DataWrapper<string>)domainObject;
                    var vm = tb.ParentViewModel as ManageCustomFieldViewModel;
                    bool result = false;
                    // With no CustomFields list there is nothing to clash with, so the name
                    // passes.
                    if (vm.CustomFields != null)
                    {
                        // The rule is broken when another field, told apart by CustomFieldID,
                        // already has the same display name. The match is exact and
                        // case-sensitive, so "Name" and "name" do not clash, and the ID test skips
                        // the field's own entry.
                        result = vm.CustomFields.Any(x => x.FieldDisplayName.Equals(tb.DataValue) && x.CustomFieldID != vm.CustomField.CustomFieldID);
                    }
                    return result;
                });

            //Setup rule.
            _fieldNameRule = new SimpleRule(
                "FieldDisplayName",
                "Field name cannot be empty.",
                domainObject =>
                {
                    // This rule is added to the view model itself, so domainObject is this view
                    // model.
                    var vm = (ManageCustomFieldViewModel)domainObject;

                    bool result = false;
                    // Only null or empty text breaks the rule; a name made of spaces passes.
                    result = string.IsNullOrEmpty(vm.FieldDisplayName.DataValue);
                    

                    return result;
                });
        }

        /// Default Constructor.
        /// </summary>
        public ManageCustomFieldViewModel()
        {
            OKCommand =
                new SimpleCommand<object, object>(
                    x => this.CanExecuteOKCommand, this.ExecuteOKCommand);

            ManageLookupValuesCommand =
            new SimpleCommand<object, object>(
                   x => this.CanExecuteManageLookupValuesCommand,
                this.ExecuteManageLookupValuesCommand);

            // The handler takes no argument, so the command parameter is dropped.
            ShowOnListsCommand =
            new SimpleCommand<object, object>(
                   x => this.CanExecuteShowOnListsCommand,
                x => this.ExecuteShowOnListsCommand());

            /* string wrappers setup as mandatory.*/
            FieldDisplayName = new DataWrapper<string>(this, _fieldDisplayNameChangeArgs);
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            // The uniqueness rule sits on the wrapper and the emptiness rule on the view model, so
            // each is checked through a different object.
            FieldDisplayName.AddRule(_fieldNameUniqueRule);
            AddRule(_fieldNameRule);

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
                // Calls the emptiness rule directly and asks the wrapper whether it is valid,
                // which covers the uniqueness rule. If either fails, OK is disabled.
                bool ok = !_fieldNameRule.ValidateRule(this) && FieldDisplayName.IsValid;
                return ok;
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
                // Only the display name is copied back here; FieldType and ShowOnLists write into
                // CustomField as soon as they change.
                CustomField.FieldDisplayName = FieldDisplayName.DataValue;
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region ManageLookupValue Command

        /// Gets a value indicating whether can execute manage lookup values command.
        /// </summary>
        private bool CanExecuteManageLookupValuesCommand
        {
            get
            {
                return true;
            }
        }

        /// Gets the manage lookup values command.
        /// </summary>
        public SimpleCommand<object, object> ManageLookupValuesCommand { get; private set; }

        /// <summary>
        /// Executes the manage lookup values command.
        /// </summary>
        /// <param name="args">The args.</param>
        private void ExecuteManageLookupValuesCommand(object args)
        {
            try
            {
                // Sends the CustomField object itself as the message payload to any colleague
                // registered for this message name.
                Mediator.Instance.NotifyColleagues("Common.CustomFieldLookupValueMessage", CustomField);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);

                _messageBoxService.ShowError("ManageLookupValuesCommand Error:" + ex.Message);
            }
        }

        #endregion

        #region ShowOnLists Command

        private bool CanExecuteShowOnListsCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> ShowOnListsCommand { get; private set; }

        private void ExecuteShowOnListsCommand()
        {
            try
            {
                // Counts every flagged field in CustomFields. If the count is over 10, this
                // field's flag is cleared and the user is told; for example, 11 flagged clears it,
                // while exactly 10 leaves it set.
                var countShowOnLists = CustomFields.Count(x => x.ShowOnLists);

                if (countShowOnLists > 10)
                {
                    CustomField.ShowOnLists = false;
                    _messageBoxService.ShowInformation(string.Format("Up to 10 custom fields can be shown on list screens.{0}To display this custom field, first remove another from being displayed.", Environment.NewLine));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, CommonUtilities.EventCategory.User);
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Change event to denote changes to FieldDisplayName
        /// </summary>
        /// <returns>Change event as PropertyChangedEventArgs object</returns>
        private static readonly PropertyChangedEventArgs _fieldDisplayNameChangeArgs =
            ObservableHelper.CreateArgs<ManageCustomFieldViewModel>(x => x.FieldDisplayName);

        private DataWrapper<string> _fieldDisplayName;

        /// <summary>
        /// FieldDisplayName
        /// </summary>
        public DataWrapper<string> FieldDisplayName
        {
            get
            {
                return _fieldDisplayName;
            }
            // The setter is private: the wrapper is created once in the constructor, and the
            // uniqueness rule is attached to that instance.
            private set
            {
                if (_fieldDisplayName == value)
                {
                    return;
                }

                _fieldDisplayName = value;
                this.NotifyPropertyChanged(_fieldDisplayNameChangeArgs);
            }
        }

        /// <summary>
        /// Change event to denote changes in the DOCustomField object
        /// </summary>
        public static readonly PropertyChangedEventArgs _customFieldEventArgs =
        ObservableHelper.CreateArgs<ManageCustomFieldViewModel>(x => x.CustomField);

        private DOCustomField _customField;

        public DOCustomField CustomField
        {
            get
            {
                return _customField;
            }

            set
            {
                if (_customField == value)
                {
                    return;
                }

                _customField = value;

                // A null CustomField leaves the wrapper's text as it was.
                if (_customField != null)
                {
                    // Loads the stored name into the wrapper, which is the value the rules and the
                    // OK command check.
                    FieldDisplayName.DataValue = CustomField.FieldDisplayName;
                }

                this.NotifyPropertyChanged(_customFieldEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _fieldTypeEventArgs =
        ObservableHelper.CreateArgs<ManageCustomFieldViewModel>(x => x.FieldType);

        public CustomFieldType FieldType
        {
            get
            {
                // Reads straight through CustomField, so reading or binding FieldType before
                // CustomField is set fails.
                return (CustomField.FieldType);
            }

            set
            {
                if (CustomField.FieldType == value)
                {
                    return;
                }

                CustomField.FieldType = value;
                // Any type other than Lookup clears HasLookup and the stored values, so switching
                // back to Lookup starts with an empty list.
                if (value != CustomFieldType.Lookup)
                {
                    CustomField.HasLookup = false;
                    CustomField.LookupValues = string.Empty;
                }

                // Both notices are raised because the new type is stored inside CustomField, and
                // views bound to either property need to refresh.
                this.NotifyPropertyChanged(_fieldTypeEventArgs);
                this.NotifyPropertyChanged(_customFieldEventArgs);
            }
        }

        /// <summary>
        /// The _custom fields
        /// </summary>
        private IList<DOCustomField> _customFields;

        /// <summary>
        /// Change event to denote changes to custom fields collection
        /// </summary>
        /// <returns>Change event as PropertyChangedEventArgs object</returns>
        public static readonly PropertyChangedEventArgs _customFieldsEventArgs =
                ObservableHelper.CreateArgs<ManageCustomFieldViewModel>(x => x.CustomFields);

        /// <summary>
        /// Gets or sets the custom fields.
        /// </summary>
        /// <value>
        /// The custom fields.
        /// </value>
        public IList<DOCustomField> CustomFields
        {
            get
            {
                return _customFields;
            }
            set
            {
                // This is a reference check; changes made inside the same list raise no notice.
                if (_customFields == value)
                {
                    return;
                }

                _customFields = value;
                NotifyPropertyChanged(_customFieldsEventArgs);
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
