/*
 * A single-description popup view model: it holds the entered text in a Cinch DataWrapper and
 * exposes flags (multi-line, numeric, decimals, minimum value) that a view can bind to. The
 * constructor creates the OK command and the wrapper, and ties the wrapper to this object's
 * Description change notification. OK is enabled only while the wrapper reports itself valid.
 * Running it closes the active popup, and any exception is logged as handled and shown in an error
 * box.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a fresh instance for each import, so one popup's text and flags do
    /// not carry into the next.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("EnterDescriptionViewModel", true)]
    public class EnterDescriptionViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Built once and shared: the Description setter raises it, and the constructor hands the
        /// same instance to the wrapper.
        /// </summary>
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs = ObservableHelper
            .CreateArgs<EnterDescriptionViewModel>(x => x.Description);

        private Cinch.DataWrapper<string> _description;

        private bool _allowMultiLine;
        public static readonly PropertyChangedEventArgs _allowMultiLineEventArgs = ObservableHelper
            .CreateArgs<EnterDescriptionViewModel>(x => x.AllowMultiLine);
                        
        private bool _isNumeric = false;
        public static readonly PropertyChangedEventArgs _isNumericEventArgs = InfObservableHelper
            .CreateArgs<EnterDescriptionViewModel>(x => x.IsNumeric);
                
        private bool _allowDecimal = false;
        public static readonly PropertyChangedEventArgs _allowDecimalEventArgs = InfObservableHelper
            .CreateArgs<EnterDescriptionViewModel>(x => x.AllowDecimals);

        private decimal _minValue;
        public static readonly PropertyChangedEventArgs _minValudEventArgs = InfObservableHelper
            .CreateArgs<EnterDescriptionViewModel>(x => x.MinValue);

        #endregion Data

        #region Public Properties

        #region OKCommand

        /// <summary>
        /// Gets the command executes to confirm the data and close the window.
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        #endregion Public Properties

        #region Property Exposures

        public bool AllowMultiLine
        {
            get { return _allowMultiLine; }
            set
            {
                // Assigning the current value returns early, so bound views get no redundant
                // change notification; the other setters use the same guard.
                if (_allowMultiLine == value)
                    return;

                _allowMultiLine = value;
                NotifyPropertyChanged(_allowMultiLineEventArgs);
            }
        }

        public DataWrapper<string> Description
        {
            get { return _description; }
            // Only the constructor assigns the wrapper; callers edit the text through the wrapper
            // instead of replacing it.
            private set
            {
                if (_description == value)
                    return;

                _description = value;
                NotifyPropertyChanged(_descriptionChangeArgs);
            }
        }

        public bool IsNumeric
        {
            get { return _isNumeric; }
            set
            {
                if (_isNumeric == value)
                    return;
                _isNumeric = value;
                NotifyPropertyChanged(_isNumericEventArgs);
            }
        }


        public bool AllowDecimals
        {
            get { return _allowDecimal; }
            set
            {
                if (_allowDecimal == value)
                    return;

                _allowDecimal = value;
                NotifyPropertyChanged(_allowDecimalEventArgs);
            }
        }

        public decimal MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue == value)
                    return;

                _minValue = value;
                NotifyPropertyChanged(_minValudEventArgs);
            }
        }
        #endregion Property Exposures

        #endregion Public Properties

        #region Constructors

        public EnterDescriptionViewModel()
        {
            // The can-execute lambda ignores its argument and rereads CanExecuteOKCommand on every
            // query, so the command's enabled state follows the description's validity.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, ExecuteOKCommand);

            // Passing this and the Description args lets the wrapper raise Description's change on
            // this view model when its own state changes.
            Description = new DataWrapper<string>(this, _descriptionChangeArgs);
        }

        #endregion Constructors

        #region Private Properties

        /// <summary>
        /// Gets a value indicating whether the user can confirm the intent.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get
            {
                // Validity is left entirely to the wrapper; this view model adds no rules of its
                // own.
                return Description.IsValid;
            }
        }

        #endregion Private Properties

        #region Private Methods

        #region ExecuteOKCommand

        private void ExecuteOKCommand(object args)
        {
            try
            {
                // True is passed to the inherited close-popup command as its argument when the
                // user confirms.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The exception is first checked against GlobalException, then logged under the
                // Handled category and its message shown; the return ends the command there.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Handled);
                _messageBoxService.ShowError(ex.Message);
                return;
            }
        }

        #endregion ExecuteOKCommand

        #endregion Private Methods
    }
}
