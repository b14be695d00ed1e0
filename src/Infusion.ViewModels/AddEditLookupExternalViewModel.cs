using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Cinch;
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
    /// The exported name must match, character for character, the string the view uses to locate
    /// this view model.
    /// </summary>
    [ExportViewModel("AddEditLookupExternalViewModel ", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AddEditLookupExternalViewModel : InfViewModelBase, IViewStatusAwareInjectionAware
    {
        #region Fields

        private static SimpleRule _codeEmptyFieldRule;
        private static SimpleRule _codeUniqueFieldRule;
        private static SimpleRule _descriptionEmptyFieldRule;
        private DOLookupExternal _currentLookupExternal;
        public static readonly PropertyChangedEventArgs _currentLookupExternalEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.CurrentLookupExternal);

        // Variables for the lookup's Code
        private static readonly PropertyChangedEventArgs _codeChangeArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.Code);
        private DataWrapper<string> _code;

        // Variables for the lookup's description
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.Description);
        private DataWrapper<string> _description;
         
        private bool _displayCode;
        public static readonly PropertyChangedEventArgs _displayCodeEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.IsCodeColumnVisible);

        private string _descriptionDisplayText;
        public static readonly PropertyChangedEventArgs _descriptionDisplayTextEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.DescriptionDisplayText);

        private string _codeDisplayText;
        public static readonly PropertyChangedEventArgs _codeDisplayTextEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.CodeDisplayText);

        private bool _validatedDescription;
        public static readonly PropertyChangedEventArgs _validatedDescriptionEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.ValidateDescription);

        private bool _validatedCode;
        public static readonly PropertyChangedEventArgs _validatedCodeEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.ValidateCode);

        private List<DOLookupExternal> _currentLookups;
        public static readonly PropertyChangedEventArgs _currentLookupsEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.CurrentLookups);

        private bool _allowDuplicates;
        public static readonly PropertyChangedEventArgs _allowDuplicatesEventArgs = InfObservableHelper.CreateArgs<AddEditLookupExternalViewModel>(x => x.AllowDuplicates);

        #endregion        

        #region Constructor
        public AddEditLookupExternalViewModel()
            : base()
        {
            // OK Command
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, ExecuteOKCommand);

            // Setup data wrappers.
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);
            // Both wrappers must exist before CurrentLookupExternal, ValidateCode or
            // ValidateDescription is set, because those setters write to or add rules to them.
            Code = new DataWrapper<string>(this, _codeChangeArgs);
        }
        #endregion

        #region Static Constructor
        /// <summary>
        /// The rules are static and shared by every instance, so any per-instance state is reached
        /// through the wrapper's ParentViewModel rather than captured.
        /// </summary>
        static AddEditLookupExternalViewModel()
        {
            // Create rules.
            _codeEmptyFieldRule = new SimpleRule("DataValue", "Code cannot be empty.", delegate(object domainObject)
            {
                DataWrapper<string> wrapper = (DataWrapper<string>)domainObject;
                // Each rule delegate returns true when the value breaks the rule, so an empty or
                // null string reports "cannot be empty".
                return string.IsNullOrEmpty(wrapper.DataValue);
            });
            _descriptionEmptyFieldRule = new SimpleRule("DataValue", "Description cannot be empty.", delegate(object domainObject)
            {
                DataWrapper<string> wrapper = (DataWrapper<string>)domainObject;
                return string.IsNullOrEmpty(wrapper.DataValue);
            });
            _codeUniqueFieldRule = new SimpleRule("DataValue", "Code must be unique.", delegate(object domainObject)
            {
                DataWrapper<string> wrapper = (DataWrapper<string>)domainObject;

                bool isInvalidDescription = false;

                // Checks if the code is empty
                if (!_codeEmptyFieldRule.ValidateRule(wrapper))
                {
                    // The wrapper's parent must be this view model with CurrentLookupExternal
                    // already set, because the check reads its Collection and LookupID.
                    var parentViewModel = wrapper.ParentViewModel as AddEditLookupExternalViewModel;
                    isInvalidDescription = !parentViewModel.CurrentClientHelper.ClientLookup.IsLookupExternalCodeUnique(parentViewModel.CurrentLookupExternal.Collection, wrapper.DataValue, parentViewModel.CurrentLookupExternal.LookupID);
                }

                return isInvalidDescription;
            });
        }
        #endregion

        #region Commands
        /// <summary>
        /// OK Confirmation Command
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                // Executable only if the Description and Code fields are valid.
                bool validDescriptionField = Description.IsValid;
                // Each wrapper is judged only by the rules added to it, so a field whose
                // validation flag was never switched on does not block OK.
                bool validCodeField = Code.IsValid;
                return (validDescriptionField && validCodeField);
            }
        }

        /// <summary>
        /// Gets the OK confirmation command.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand(object args)
        {
            try
            {
                // Validate the view model before processing the save.
                if (Validate())
                {
                    // Update the data model with the view model values.
                    ConvertViewModelToDataModel();

                    // Close the add/edit window
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // Need this different type of exception not to be handled here.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // The error is logged before the message box is shown.
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataAccess);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the external lookup entity that is being edited
        /// </summary>
        public DOLookupExternal CurrentLookupExternal
        {
            get { return _currentLookupExternal; }
            set
            {
                if (_currentLookupExternal == value) return;

                // Assigned before the wrappers are refreshed, so anything that reads
                // CurrentLookupExternal during the refresh, such as the code uniqueness rule, sees
                // the new item.
                _currentLookupExternal = value;

                // and we want to update the original values to reflect where we start from.
                ConvertDataModelToViewModel();

                NotifyPropertyChanged(_currentLookupExternalEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the lookup's Code
        /// </summary>
        public DataWrapper<string> Code
        {
            get { return _code; }
            private set
            {
                if (_code == value) return;
                _code = value;
                NotifyPropertyChanged(_codeChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the lookup's description
        /// </summary>
        public DataWrapper<string> Description
        {
            get { return _description; }
            private set
            {
                if (_description == value) return;
                _description = value;
                NotifyPropertyChanged(_descriptionChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the lookup's Code column visibility 
        /// </summary>
        public bool IsCodeColumnVisible
        {
            get { return _displayCode; }
            set
            {
                if (_displayCode == value) return;
                _displayCode = value;
                NotifyPropertyChanged(_displayCodeEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Description label display text
        /// </summary>
        public string DescriptionDisplayText
        {
            get { return _descriptionDisplayText; }
            set
            {
                if (_descriptionDisplayText == value) return;
                _descriptionDisplayText = value;
                NotifyPropertyChanged(_descriptionDisplayTextEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Code label display text
        /// </summary>
        public string CodeDisplayText
        {
            get { return _codeDisplayText; }
            set
            {
                if (_codeDisplayText == value) return;
                _codeDisplayText = value;
                NotifyPropertyChanged(_codeDisplayTextEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Validation state of description wrapper.
        /// </summary>
        public bool ValidateDescription
        {
            get { return _validatedDescription; }
            set
            {
                if (_validatedDescription == value) return;
                _validatedDescription = value;

                // Add rules if set to validate the lookup.
                if (value)
                {
                    // Validation for empty description.
                    _description.AddRule(_descriptionEmptyFieldRule);
                }

                NotifyPropertyChanged(_validatedDescriptionEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the Validation state of code wrapper.
        /// </summary>
        public bool ValidateCode
        {
            get { return _validatedCode; }
            set
            {
                if (_validatedCode == value) return;
                _validatedCode = value;

                // Add rules if set to validate the lookup.
                if (value)
                {
                    // Validation for empty fields.
                    _code.AddRule(_codeEmptyFieldRule);

                    // Validation for unique code fields.
                    _code.AddRule(_codeUniqueFieldRule);
                }

                NotifyPropertyChanged(_validatedCodeEventArgs);
            }
        }

        /// <summary>
        /// Current lookups collection 
        /// </summary>
        public List<DOLookupExternal> CurrentLookups
        {
            get { return _currentLookups; }
            set
            {
                if (_currentLookups == value) return;
                _currentLookups = value;
                NotifyPropertyChanged(_currentLookupsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the AllowDuplicates check
        /// if False, validate if the details entered for the lookup are already exists
        /// </summary>
        public bool AllowDuplicates
        {
            get { return _allowDuplicates; }
            set
            {
                if (_allowDuplicates == value) return;
                _allowDuplicates = value;
                NotifyPropertyChanged(_allowDuplicatesEventArgs);
            }
        }
        #endregion

        #region Screen Control Methods
        /// <summary>
        /// Takes the data model (actual page value) and passes the information into the view model.
        /// This will take the CurrentLookupExternal object and pass it to the textboxes/other tools for processing and display.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            // Only strings can be passed directly, other data types need to be converted first.
            if (CurrentLookupExternal != null)
            {
                // A null item leaves the wrappers holding the previous item's values, because this
                // copy only runs for a non-null item.
                Code.DataValue = CurrentLookupExternal.Code;
                Description.DataValue = CurrentLookupExternal.Description;
            }
        }

        /// <summary>
        /// Takes the view model (data entered by the user) and passes data to the current lookup object (the actual page item that's getting modified)
        /// Takes the data entered in the textboxes and passes them to the object attached to the view.
        /// This will take the values typed into the form and assign them to the CurrentLookupExternal object.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            // The code is always stored upper-cased, so "abc" is saved as "ABC". A null code makes
            // ToUpper throw; the OK handler then logs and shows the error and the popup stays
            // open.
            CurrentLookupExternal.Code = Code.DataValue.ToUpper();
            CurrentLookupExternal.Description = Description.DataValue;
        }

        /// <summary>
        /// Method to validate the viewmodel.
        /// </summary>
        /// <returns></returns>
        private bool Validate()
        {
            // Only the description duplicate check runs here; the empty and unique code rules are
            // enforced earlier through CanExecuteOKCommand.
            bool isValidated = true;

            // Validate the duplicate table value only when the allowduplicate is set to false
            if (!AllowDuplicates)
            {
                // Check whether the details entered for the lookup are already exist 
                // if yes, Show the information prompt and return false
                var match = CurrentLookups.FirstOrDefault(x => x.Description == Description.DataValue && x.LookupID != CurrentLookupExternal.LookupID);

                if (match != null)
                {
                    isValidated = false;
                    _messageBoxService.ShowInformation("An item already exists with the entered description and cannot be saved.");
                }
            }

            return isValidated;
        }

        #endregion
        #region Status Rules

        /// <summary>
        /// Called by the ViewModelLocator to inject the service.
        /// </summary>
        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            // We have to hold the ref as WeakEvent not used!
            IViewAwareStatus statusService = viewAwareStatusService;
            statusService.ViewLoaded += new Action(status_ViewLoaded);
        }

        /// <summary>
        /// Callback executed when the View is loaded and ready for us!
        /// </summary>
        private void status_ViewLoaded()
        {
            string focusTextBoxProperty = "Description";

            // When the code column is shown, focus goes to Code; otherwise it goes to Description.
            // The focus event is queued at Loaded priority so it runs after the current loading
            // work has finished.
            if (IsCodeColumnVisible)
            {
                focusTextBoxProperty = "Code";
            }
            // Must protect against the fact that the injection above does not 
            // whether the view actually uses a view model with this interface so we have
            // no guarantee it will be called
            try
            {
                // Raise an event in the viewmodel that the view will handle ... This 
                // ensures the there is no reference to the UI Element in the viewmodel...fantastic!
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => RaiseFocusEvent(focusTextBoxProperty)), DispatcherPriority.Loaded, null);
            }
            catch
            { }

        }
        #endregion
    }
}
