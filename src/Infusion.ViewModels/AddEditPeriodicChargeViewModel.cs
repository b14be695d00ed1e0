/*
 * Backs a pop-up dialog for adding or editing one DOPeriodicCharge: assigning CurrentCharge copies
 * its values into bindable properties, and the OK command copies them back and saves the charge.
 * The charge stays shared and is changed in place, so the same object is both loaded and saved.
 * NextDueDate is a validated wrapper, and OK is only enabled once a GL account is chosen and the
 * date passes its rule. Some setters and getters read CurrentCharge, so it must be assigned before
 * SelectedEntity gets a non-null value or TaxGroups is first read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class AddEditPeriodicChargeViewModel : InfViewModelBase
    {
        /// <summary>
        /// Holds the data-wrapper properties found on this instance at construction time.
        /// </summary>
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;

        /// <summary>
        /// The delegate yields true only when the wrapped date equals GlobalConstants.MinimumDate,
        /// the unset value that the message asks the user to replace.
        /// </summary>
        private static readonly SimpleRule _nextDueDateEmptyRule = 
            new SimpleRule("DataValue", "Please enter a valid due date.",(domainObject)=> 
            {
                bool isValid = false;
                var item = (DataWrapper<DateTime>)domainObject;
                isValid = item.DataValue == GlobalConstants.MinimumDate;
                return isValid;    
            });

        public AddEditPeriodicChargeViewModel()
        {
            // The wrapper is created before the helper collects wrapper properties, so NextDueDate
            // already exists when it is gathered.
            NextDueDate = new DataWrapper<DateTime>(this, _nextDueDateChangeArgs);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            // The can-execute lambdas read the properties each time they run, so the buttons
            // follow the current state rather than a snapshot.
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());

            NextDueDate.AddRule(_nextDueDateEmptyRule);
        }

        #region CanExecuteOKCommand

        /// <summary>
        /// gets if OK button should be enabled
        /// </summary>
        private bool CanExecuteOKCommand
        {
            // Both parts are needed: SelectedEntity is dereferenced when the charge is saved, and
            // an invalid date must not reach the model.
            get { return SelectedEntity != null && NextDueDate.IsValid; }
        }

        #endregion

        #region OKCommand

        /// <summary>
        /// get/set OKCommand
        /// </summary>
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// ok command implementation
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // Copying into the model must come before the save, or the stored charge would
                // keep its old values; a failure here skips both the save and the close.
                ConvertViewModelToDataModel();
                CurrentClientHelper.ClientCustomers.SavePeriodicCharge(CurrentCharge);
                // The value true tells the pop-up's owner that the dialog ended with OK, while
                // cancel passes false.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception exception)
            {
                // Every failure in the conversion, save or close lands here: the exception is
                // checked against GlobalException, shown to the user, then logged as an error, and
                // the pop-up stays open.
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.Error);
            }
        }

        #endregion

        #region CanExecuteCancelCommand

        /// <summary>
        /// gets if Cancel button should be enabled
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        #endregion

        #region CancelCommand

        /// <summary>
        /// get/set CancelCommand
        /// </summary>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// cancel command implementation
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                // Nothing is copied back to CurrentCharge, so edits made only in the view-model
                // properties are dropped.
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception exception)
            {
                ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
                _messageBoxService.ShowError(exception.Message);
                CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.Error);
            }
        }

        #endregion

        /// <summary>
        /// Assigning a different charge refreshes the bound fields from it; setting null leaves
        /// those fields holding the previous charge's values. Equality is by reference, so
        /// assigning the same object again does not reload it.
        /// </summary>
        public DOPeriodicCharge CurrentCharge
        {
            get
            {
                return _currentCharge;
            }
            set
            {
                if (_currentCharge == value)
                {
                    return;
                }

                _currentCharge = value;

                if (_currentCharge != null)
                {
                    ConvertDataModelToViewModel();
                }

                NotifyPropertyChanged(_currentChargeEventArgs);
            }
        }

        private DOPeriodicCharge _currentCharge;
        public static readonly PropertyChangedEventArgs _currentChargeEventArgs = 
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.CurrentCharge);

        public virtual PeriodicChargeFrequencyType FrequencyType
        {
            get
            {
                return _frequencyType;
            }
            set
            {
                if (_frequencyType == value)
                {
                    return;
                }

                _frequencyType = value;

                // Only Days and Months set a label; any other value keeps the previous text.
                switch (_frequencyType)
                {
                    case PeriodicChargeFrequencyType.Days:
                        FrequencyDisplayText = "Number of Days";
                        break;
                    case PeriodicChargeFrequencyType.Months:
                        FrequencyDisplayText = "Number of Months";
                        break;
                }

                NotifyPropertyChanged(_frequencyTypeEventArgs);
            }
        }

        private PeriodicChargeFrequencyType _frequencyType;
        public static readonly PropertyChangedEventArgs _frequencyTypeEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.FrequencyType);

        public string FrequencyDisplayText
        {
            get
            {
                return _frequncyDisplayText;
            }
            set
            {
                if (_frequncyDisplayText == value)
                {
                    return;
                }

                _frequncyDisplayText = value;

                NotifyPropertyChanged(_frequncyDisplayTextEventArgs);
            }
        }

        private string _frequncyDisplayText;
        public static readonly PropertyChangedEventArgs _frequncyDisplayTextEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.FrequencyDisplayText);

        /// <summary>
        /// The GL account the charge will be booked against; its AccountID is written to the charge
        /// on OK.
        /// </summary>
        public DOFinAccountGL SelectedEntity
        {
            get
            {
                return _selectedEntity;
            }
            set
            {
                if (_selectedEntity == value)
                {
                    return;
                }

                _selectedEntity = value;

                // The account name becomes the description only when the charge has no text there
                // yet, so a description the user typed is kept. A non-null value here needs
                // CurrentCharge to be set.
                if (_selectedEntity != null && string.IsNullOrWhiteSpace(CurrentCharge.Description))
                {
                    CurrentCharge.Description = _selectedEntity.Name;
                }

                NotifyPropertyChanged(_selectedEntityEventArgs);
            }
        }

        private DOFinAccountGL _selectedEntity;
        public static readonly PropertyChangedEventArgs _selectedEntityEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.SelectedEntity);

        /// <summary>
        /// Stored and announced only; neither conversion method reads or writes it.
        /// </summary>
        public string SelectedCode
        {
            get
            {
                return _selectedCode;
            }
            set
            {
                if (_selectedCode == value)
                {
                    return;
                }

                _selectedCode = value;

                NotifyPropertyChanged(_selectedCodeEventArgs);
            }
        }

        private string _selectedCode;
        public static readonly PropertyChangedEventArgs _selectedCodeEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.SelectedCode);

        /// <summary>
        /// get/set the _nextDueDate
        /// </summary>
        /// <returns>_nextDueDate value</returns>
        public DataWrapper<System.DateTime> NextDueDate
        {
            get
            {
                return _nextDueDate;
            }

            // The private setter keeps the same wrapper for the dialog's life, so the rule added
            // in the constructor stays attached.
            private set
            {
                if (_nextDueDate == value)
                {
                    return;
                }

                _nextDueDate = value;

                NotifyPropertyChanged(_nextDueDateChangeArgs);
            }
        }

        private DataWrapper<System.DateTime> _nextDueDate;
        private static readonly PropertyChangedEventArgs _nextDueDateChangeArgs = 
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.NextDueDate);

        /// <summary>
        /// Loaded lazily on first read, and that first read may also change
        /// CurrentCharge.TaxGroupID.
        /// </summary>
        public ObservableCollection<DOFinTaxGroup> TaxGroups
        {
            get
            {
                if (_taxGroups == null)
                {
                    _taxGroups = new ObservableCollection<DOFinTaxGroup>(CurrentClientHelper.ClientFinancial.GetTaxGroups(false));

                    // A TaxGroupID of 0 means the charge has no group yet, so a default is picked:
                    // the first group whose name contains "New Zealand", otherwise the first group
                    // in the list.
                    if (CurrentCharge.TaxGroupID == 0)
                    {
                        var newZealand = _taxGroups.FirstOrDefault(x => x.TaxGroup.Contains("New Zealand"));
                        if (newZealand != null)
                        {
                            CurrentCharge.TaxGroupID = newZealand.TaxGroupID;
                        }
                        else
                        {
                            // With an empty list, First throws InvalidOperationException.
                            CurrentCharge.TaxGroupID = _taxGroups.First().TaxGroupID;
                        }   
                    }
                }

                return _taxGroups;
            }

            set
            {
                if (_taxGroups == value)
                {
                    return;
                }

                _taxGroups = value;

                // Only a newly assigned collection raises a change notice; the lazy load in the
                // getter does not.
                NotifyPropertyChanged(_taxGroupsEventArgs);
            }
        }

        private ObservableCollection<DOFinTaxGroup> _taxGroups;
        public static readonly PropertyChangedEventArgs _taxGroupsEventArgs = 
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.TaxGroups);

        /// <summary>
        /// Held as a double for binding and turned back into a decimal on save.
        /// </summary>
        public double TotalAmount
        {
            get
            {
                return _totalAmount;
            }
            set
            {
                if (_totalAmount == value)
                {
                    return;
                }

                _totalAmount = value;

                NotifyPropertyChanged(_totalAmountEventArgs);
            }
        }

        private double _totalAmount;
        public static readonly PropertyChangedEventArgs _totalAmountEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.TotalAmount);

        /// <summary>
        /// Count of days or months between charges, depending on FrequencyType.
        /// </summary>
        public double Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                if (_frequency == value)
                {
                    return;
                }

                _frequency = value;

                NotifyPropertyChanged(_frequencyEventArgs);
            }
        }

        private double _frequency;
        public static readonly PropertyChangedEventArgs _frequencyEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.Frequency);

        /// <summary>
        /// Held as a double for binding and written back to the charge as a whole number on OK.
        /// </summary>
        public double PaymentsRemaining
        {
            get
            {
                return _paymentsRemaining;
            }
            set
            {
                if (_paymentsRemaining == value)
                {
                    return;
                }

                _paymentsRemaining = value;

                NotifyPropertyChanged(_paymentsRemainingEventArgs);
            }
        }

        private double _paymentsRemaining;
        public static readonly PropertyChangedEventArgs _paymentsRemainingEventArgs =
            InfObservableHelper.CreateArgs<AddEditPeriodicChargeViewModel>(x => x.PaymentsRemaining);

        /// <summary>
        /// FrequencyType is assigned first, so its setter updates FrequencyDisplayText as part of
        /// the load. The date goes through DataValue rather than a new wrapper, so its rule stays
        /// attached.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            FrequencyType = CurrentCharge.FrequencyType;
            NextDueDate.DataValue = CurrentCharge.NextDueDate;
            TotalAmount = Convert.ToDouble(CurrentCharge.TotalAmount);
            Frequency = Convert.ToDouble(CurrentCharge.Frequency);
            PaymentsRemaining = Convert.ToDouble(CurrentCharge.PaymentsRemaining);
        }

        /// <summary>
        /// Runs only from the OK command, after CanExecuteOKCommand has ensured SelectedEntity is
        /// not null.
        /// </summary>
        private void ConvertViewModelToDataModel()
        {
            CurrentCharge.FrequencyType = FrequencyType;
            CurrentCharge.NextDueDate = NextDueDate.DataValue;
            // A double such as 0.1 can become a decimal that differs slightly from the typed text.
            CurrentCharge.TotalAmount = Convert.ToDecimal(TotalAmount);
            CurrentCharge.GLAccountID = SelectedEntity.AccountID;
            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even one: 2.5
            // becomes 2, 3.5 becomes 4. Values outside the int range throw OverflowException,
            // which the OK command's catch shows and logs.
            CurrentCharge.Frequency = Convert.ToInt32(Frequency);
            CurrentCharge.PaymentsRemaining = Convert.ToInt32(PaymentsRemaining);
        }
    }
}
