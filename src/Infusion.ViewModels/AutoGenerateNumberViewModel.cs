/*
 * Lets the user set the next number in one of the auto-number sequences held on the server.
 * Assigning AutoNumType loads that sequence's current value from CurrentClientHelper.ClientAdmin
 * into CurrentHighestNumber and NextAutoNumber. SetAssetAutoNumCommand then opens a description
 * dialog prefilled with NextAutoNumber. It checks the entry with the static empty and numeric
 * rules, plus an instance rule against CurrentHighestNumber for restricted users, writes the
 * accepted value back and re-reads it. Set AutoNumType before the command runs; otherwise the
 * dialog starts with no text and the lower-bound rule compares against 0, since Convert.ToInt32
 * turns a null string into 0.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.UI;
using Infusion.CommonUtilities.UI.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// This class handles setting the next automatically generated number.
    /// </summary>
    [ExportViewModel("AutoGenerateNumberViewModel ")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutoGenerateNumberViewModel : InfViewModelBase
    {
        /// <summary>
        /// Constructor that initialises a new instance of the AutoGenerateNumberViewModel
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public AutoGenerateNumberViewModel()
        {
            // The command can always run. Differences between users are handled inside
            // ExecuteSetAssetAutoNumCommand, which decides which rules are attached and whether a
            // warning is shown.
            SetAssetAutoNumCommand = new SimpleCommand<Object, Object>(x => CanExecuteSetAssetAutoNumCommand, x => ExecuteSetAssetAutoNumCommand());
            

            // This rule is built per instance rather than statically because it reads this
            // instance's CurrentHighestNumber. Like the other rules, the lambda returns true when
            // the value is invalid.
            _greaterThanCurrentRule = new SimpleRule("DataValue", String.Format("The next auto number cannot be less than the currently set number."), domainObject =>
            {
                bool invalid = false;
                var data = (DataWrapper<string>)domainObject;
                int maxValue = Convert.ToInt32(CurrentHighestNumber);
                // Compare only when the empty and numeric rules both pass (each returns false), so
                // Convert.ToInt32 never sees blank or non-numeric text. Such input is reported by
                // those rules alone.
                if (!_emptyFieldRule.ValidateRule(data) && !_intFieldRule.ValidateRule(data))
                {
                    // An equal value counts as invalid: with a current number of 42, entering 42
                    // is rejected and 43 is accepted.
                    invalid = (Convert.ToInt32(data.DataValue) <= maxValue);
                }
                return invalid;
            });
        }

        #region SetAssetAutoNumCommand

        /// <summary>
        /// Method to determine whether the user can execute 
        /// </summary>
        private bool CanExecuteSetAssetAutoNumCommand
        {
            get
            {
                
                return true;
            }
        }

        /// <summary>
        /// Public ICommand to associate with relevant view
        /// </summary>
        public SimpleCommand<Object, Object> SetAssetAutoNumCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the SetAssetAutoNumCommand
        /// </summary>
        private void ExecuteSetAssetAutoNumCommand()
        {
            try
            {
               
                   
                    var description = new EnterDescriptionViewModel();
                    description.DisplayName = "Set Current Asset Auto Code.";
                    description.Description.DataValue = NextAutoNumber;
                    description.Description.AddRule(_emptyFieldRule);
                    description.Description.AddRule(_intFieldRule);

                    // Users who are not super users and lack reduction permission get the
                    // lower-bound rule, so the dialog itself refuses values not above the current
                    // number. Super users never get this rule.
                    if (!CurrentUserSession.User.IsSuperUser && !AllowAutoNumReduction)
                    {
                        description.Description.AddRule(_greaterThanCurrentRule);

                    }

                    // ShowDialog returns a nullable bool. Only an explicit true continues; false
                    // or null leaves the sequence unchanged.
                    var result = _uiVisualizerService.ShowDialog("Common.GenericWindow", description);

                    if (result.HasValue && result.Value)
                    {
                        bool continueOnWarning = true;

                        // Only a super user without AllowAutoNumReduction is asked to confirm,
                        // whatever value they entered. Other users were already limited by the
                        // rule above, and when reduction is allowed nobody is prompted.
                        if (!AllowAutoNumReduction && CurrentUserSession.User.IsSuperUser)
                        {
                            if (_messageBoxService.ShowYesNo("Reducing an Auto generated number to lesser number is not recommended.{0}Are you sure you wish to continue?{0}This will generate a warning in the audit log.".FormatWith(Environment.NewLine), CustomDialogIcons.Question) == CustomDialogResults.No)
                            {
                                continueOnWarning = false;
                            }
                        }

                        if (continueOnWarning)
                        {
                            // The server holds the current (last used) number, so one is
                            // subtracted: entering 50 stores 49. AllowAutoNumReduction is passed
                            // along with the new value.
                            CurrentClientHelper.ClientAdmin.UpdateAuditNum(AutoNumType, (Convert.ToInt32(description.Description.DataValue) - 1), AllowAutoNumReduction);
                            // NextAutoNumber is re-read from the server instead of copied from the
                            // entry, so it shows what was actually stored. In the example, 49 + 1
                            // gives back 50.
                            NextAutoNumber = (CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(AutoNumType) + 1).ToString();
                        }
                    }
                

            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                // Exceptions that reach here, from the dialog or the server calls, are shown by
                // message and logged as informational instead of leaving the command.
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.InformationalOnly);
            }
        }

        #endregion COMMAND


        #region Public Properties

        #region CurrentHighestNumber.

        //Variable and event args for Current Highest Number.
        private static SimpleRule _emptyFieldRule = new SimpleRule("DataValue", "The next autonumber cannot be empty.", domainObject =>
        {
            var data = (DataWrapper<string>)domainObject;
            // This rule breaks only on null or empty text. Whitespace alone passes it and is then
            // rejected by the numeric rule, because Int32.TryParse fails on it.
            return (String.IsNullOrEmpty(data.DataValue));
        });
        private static SimpleRule _intFieldRule = new SimpleRule("DataValue", "The entered value must be numeric.", domainObject =>
        {
            bool invalid = false;
            var data = (DataWrapper<string>)domainObject;
            int value = 0;
            // TryParse also fails for values outside the Int32 range, so an entry such as
            // 3000000000 is reported as non-numeric.
            invalid = !Int32.TryParse(data.DataValue, out value);
            return invalid;
        });


        /// <summary>
        /// Assigned in the constructor. It is an instance field because its lambda reads this
        /// instance's CurrentHighestNumber.
        /// </summary>
        private SimpleRule _greaterThanCurrentRule;
        /// <summary>
        /// Holds the sequence's current value as text. It is filled by the AutoNumType setter and
        /// read by the lower-bound rule.
        /// </summary>
        private string _currentHighestNumber;
        public static readonly PropertyChangedEventArgs _currentHighestNumberEventArgs = InfObservableHelper.CreateArgs<AutoGenerateNumberViewModel>(x => x.CurrentHighestNumber);

        /// <summary>
        /// Get or set the Current Highest Number for the AGN.
        /// </summary>
        public string CurrentHighestNumber
        {
            get
            {
                return _currentHighestNumber;
            }
            set
            {
                if (_currentHighestNumber == value)
                {
                    return;
                }
                _currentHighestNumber = value;

                NotifyPropertyChanged(_currentHighestNumberEventArgs);
            }
        }
        #endregion

        #region Next Auto Number.

        //Variable and event args for Next Auto Number.
        private string _nextAutoNumber;
        public static readonly PropertyChangedEventArgs _nextAutoNumberEventArgs = ObservableHelper.CreateArgs<AutoGenerateNumberViewModel>(x => x.NextAutoNumber);

        /// <summary>
        /// Get or set the Next Auto Number for the AGN.
        /// </summary>
        public string NextAutoNumber
        {
            get
            {
                return _nextAutoNumber;
            }
            set
            {
                if (_nextAutoNumber == value)
                {
                    return;
                }
                _nextAutoNumber = value;

                NotifyPropertyChanged(_nextAutoNumberEventArgs);
            }
        }
        #endregion

        #region AutoNumType

        //Variable and event args for AutoNumType.
        private AuditNumType _autoNumType;
        public static readonly PropertyChangedEventArgs _autoNumTypeEventArgs = ObservableHelper.CreateArgs<AutoGenerateNumberViewModel>(x => x.AutoNumType);

        /// <summary>
        /// Get or set the AutoNumType for the AGN.
        /// </summary>
        [DataMember]
        public virtual AuditNumType AutoNumType
        {
            get
            {
                return _autoNumType;
            }
            set
            {
                if (_autoNumType == value)
                {
                    return;
                }
                _autoNumType = value;

                // UNKNOWN skips the server lookup and leaves both numbers as they were. Otherwise
                // the current value fills CurrentHighestNumber and that value plus one becomes
                // NextAutoNumber, so a current value of 42 gives 43. Each assignment makes its own
                // GetCurrentAuditNum call.
                if (_autoNumType != AuditNumType.UNKNOWN)
                {
                    CurrentHighestNumber = CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(AutoNumType).ToString();
                    NextAutoNumber = (CurrentClientHelper.ClientAdmin.GetCurrentAuditNum(_autoNumType) + 1).ToString();
                }

                // The notification is raised after both numbers are refreshed, so listeners
                // reacting to AutoNumType already see the loaded values.
                NotifyPropertyChanged(_autoNumTypeEventArgs);
            }
        }
        #endregion

        #region AllowAutoNumReduction
        /// <summary>
        /// AllowAutoNumReduction variable
        /// </summary>
        private bool _allowAutoNumReduction;

        /// <summary>
        /// AllowAutoNumReduction EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _allowAutoNumReductionEventArgs = ObservableHelper.CreateArgs<AutoGenerateNumberViewModel>(x => x.AllowAutoNumReduction);


        /// <summary>
        /// Get or set whether the auto number may be reduced.
        /// </summary>
        [DataMember]
        public virtual bool AllowAutoNumReduction
        {
            get
            {
                return _allowAutoNumReduction;
            }
            set
            {
                if (_allowAutoNumReduction == value)
                {
                    return;
                }
                // ExecuteSetAssetAutoNumCommand reads this value each time it runs, so a change
                // applies from the next run of the command on.
                _allowAutoNumReduction = value;

                NotifyPropertyChanged(_allowAutoNumReductionEventArgs);
            }
        }
        #endregion
        #endregion
    }
}
