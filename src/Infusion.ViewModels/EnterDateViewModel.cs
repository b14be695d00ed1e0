using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Date selector view model allows selection of a date
    /// </summary>
    [ExportViewModel("EnterDateViewModel", true)]
    public class EnterDateViewModel : InfEditableValidatingViewModelBase
    {
        #region Member Variables

        #region Description
        /// <summary>
        /// Description variable
        /// </summary>
        private string _description;

        /// <summary>
        /// Description EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _descriptionEventArgs = ObservableHelper.CreateArgs<EnterDateViewModel>(x => x.Description);
        #endregion

        //Date field rule.
        private static SimpleRule _dateEmptyRule = null;

        #endregion
        /// <summary>
        /// Constructor that initialises a new instance of the EnterDateViewModel
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public EnterDateViewModel()
        {
            //----- Create Commands Here
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
            
            // The start value is MinimumDate, which the empty-date rule treats as no date, so the
            // wrapper is invalid until a real date is chosen.
            Value = new DataWrapper<DateTime>(this, _valueChangeArgs);
            _value.DataValue = GlobalConstants.MinimumDate;
            // The static constructor has run before any instance constructor, so this rule is
            // assigned. One rule instance is shared by every instance.
            _value.AddRule(_dateEmptyRule);
        }

        #region Event Args

        //Event args for the date value
        static readonly PropertyChangedEventArgs _valueChangeArgs = ObservableHelper.CreateArgs<EnterDateViewModel>(x => x.Value);

        #endregion Event Args

        #region Validation Rules
        /// <summary>
        /// Static constructor.
        /// </summary>
        static EnterDateViewModel()
        {
            //Empty date check rule.
            _dateEmptyRule = new SimpleRule("DataValue", "Date cannot be empty.", domainObject =>
            {
                var data = (DataWrapper<DateTime>)domainObject;
                // MinimumDate stands for "not entered"; any other date passes.
                bool invalid = data.DataValue.Equals(GlobalConstants.MinimumDate);
                return invalid;
            });

        #endregion VALIDATION RULES

        }

        #region OkCommand

        /// <summary>
        /// Determines if user can execute OkCommand
        /// </summary>
        /// <returns>Whether user can execute OkCommand</returns>
        private bool CanExecuteOKCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set when the OK Command is pushed
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the OkCommand
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // When the date is invalid, the popup stays open and nothing is shown here. The
                // wrapper's rule message is the feedback.
                if (_value.IsValid)
                {
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.InformationalOnly);
                _messageBoxService.ShowError("OKCommand Error:" + e.Message);
            }
        }
        #endregion OkCommand

        #region Public Properties

        #region Description
        /// <summary>
        /// Accessor for the Description
        /// </summary>
        public string Description
        {
            get { return _description; }

            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;

                NotifyPropertyChanged(_descriptionEventArgs);
            }
        }
        #endregion

        #region Value
        /// <summary>
        /// Private variable for the Value.
        /// </summary>
        private DataWrapper<DateTime> _value;

        /// <summary>
        /// Gets the current date value.
        /// </summary>        
        public DataWrapper<DateTime> Value
        {
            get
            {
                return _value;
            }

            private set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;

                NotifyPropertyChanged(_valueChangeArgs);
            }
        }
        #endregion

        #endregion
    }
}
