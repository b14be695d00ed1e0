/*
 * Lets the user add and remove weekly backup schedules on the server. Seven day flags, an
 * IsCheckAll flag that sets them all, and SelectedTime describe the schedule to add.
 * AddScheduleCommand sends one schedule per checked day through ActualAddBackupSchedule, which
 * encodes weekday and hour as a DateTime counted from GlobalConstants.MinimumDate. AllSchedules is
 * loaded from the server on first read and reassigned after each successful add or delete so bound
 * views refresh, and DeleteScheduleCommand removes whatever SelectedSchedule holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("ScheduledBackupsViewModel", true)]
    public class ScheduledBackupsViewModel : InfViewModelBase
    {
        public ScheduledBackupsViewModel()
        {
            DisplayName = "Scheduled Backups";

            // Both commands can always execute; missing input and failures are reported by the
            // Execute methods through message boxes.
            AddScheduleCommand = new SimpleCommand<object, object>(
                x => { return CanExecuteAddScheduleCommand; },
                x => { ExecuteAddScheduleCommand(); });

            DeleteScheduleCommand = new SimpleCommand<object, object>(
                x => { return CanExecuteDeleteScheduleCommand; },
                x => { ExecuteDeleteScheduleCommand(); });
        }

        #region Model

        private bool _isMonday;
        public static readonly PropertyChangedEventArgs _isMondayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsMonday);
        /// <summary>
        /// Each day flag only stores its value and notifies; nothing here clears IsCheckAll when a
        /// single day is unchecked.
        /// </summary>
        public bool IsMonday
        {
            get { return _isMonday; }
            set
            {
                if (_isMonday == value)
                {
                    return;
                }
                _isMonday = value;
                NotifyPropertyChanged(_isMondayEventArgs);
            }
        }

        private bool _isTuesday;
        public static readonly PropertyChangedEventArgs _isTuesdayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsTuesday);
        public bool IsTuesday
        {
            get { return _isTuesday; }
            set
            {
                if (_isTuesday == value)
                {
                    return;
                }
                _isTuesday = value;
                NotifyPropertyChanged(_isTuesdayEventArgs);
            }
        }

        private bool _isWednesday;
        public static readonly PropertyChangedEventArgs _isWednesdayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsWednesday);
        public bool IsWednesday
        {
            get { return _isWednesday; }
            set
            {
                if (_isWednesday == value)
                {
                    return;
                }
                _isWednesday = value;
                NotifyPropertyChanged(_isWednesdayEventArgs);
            }
        }

        private bool _isThursday;
        public static readonly PropertyChangedEventArgs _isThursdayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsThursday);
        public bool IsThursday
        {
            get { return _isThursday; }
            set
            {
                if (_isThursday == value)
                {
                    return;
                }
                _isThursday = value;
                NotifyPropertyChanged(_isThursdayEventArgs);
            }
        }

        private bool _isFriday;
        public static readonly PropertyChangedEventArgs _isFridayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsFriday);
        public bool IsFriday
        {
            get { return _isFriday; }
            set
            {
                if (_isFriday == value)
                {
                    return;
                }
                _isFriday = value;
                NotifyPropertyChanged(_isFridayEventArgs);
            }
        }

        private bool _isSaturday;
        public static readonly PropertyChangedEventArgs _isSaturdayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsSaturday);
        public bool IsSaturday
        {
            get { return _isSaturday; }
            set
            {
                if (_isSaturday == value)
                {
                    return;
                }
                _isSaturday = value;
                NotifyPropertyChanged(_isSaturdayEventArgs);
            }
        }

        private bool _isSunday;
        public static readonly PropertyChangedEventArgs _isSundayEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsSunday);
        public bool IsSunday
        {
            get { return _isSunday; }
            set
            {
                if (_isSunday == value)
                {
                    return;
                }
                _isSunday = value;
                NotifyPropertyChanged(_isSundayEventArgs);
            }
        }

        private bool _isCheckAll;
        public static readonly PropertyChangedEventArgs _isCheckAllEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.IsCheckAll);
        /// <summary>
        /// Setting this copies the value into all seven day flags, so unchecking it also clears
        /// every day. It returns early when unchanged, so setting the same value again does not
        /// reset days edited one by one.
        /// </summary>
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set
            {
                if (_isCheckAll == value)
                {
                    return;
                }
                _isCheckAll = value;
                NotifyPropertyChanged(_isCheckAllEventArgs);

                IsMonday = value;
                IsTuesday = value;
                IsWednesday = value;
                IsThursday = value;
                IsFriday = value;
                IsSaturday = value;
                IsSunday = value;
            }
        }

        private TimeSpan _selectedTime;
        public static readonly PropertyChangedEventArgs _selectedTimeEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.SelectedTime);
        /// <summary>
        /// Only the Hours part is read when schedules are built; minutes and seconds are ignored.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                if (_selectedTime == value)
                {
                    return;
                }
                _selectedTime = value;
                NotifyPropertyChanged(_selectedTimeEventArgs);
            }
        }

        private List<DOAdminBackupSchedule> _allSchedules;
        public static readonly PropertyChangedEventArgs _allSchedulesEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.AllSchedules);
        /// <summary>
        /// Fetched on first read and cached; afterwards refreshed only when the add and delete
        /// commands assign a new list through the setter, which raises the notification the getter
        /// does not.
        /// </summary>
        public List<DOAdminBackupSchedule> AllSchedules
        {
            get
            {
                if (_allSchedules == null)
                {
                    _allSchedules = CurrentClientHelper.ClientAdmin.GetAdminBackupSchedulesByUser();
                }
                return _allSchedules;
            }
            set
            {
                if (_allSchedules == value)
                {
                    return;
                }
                _allSchedules = value;
                NotifyPropertyChanged(_allSchedulesEventArgs);
            }
        }

        private DOAdminBackupSchedule _selectedSchedule;
        public static readonly PropertyChangedEventArgs _selectedScheduleEventArgs = ObservableHelper.CreateArgs<ScheduledBackupsViewModel>(x => x.SelectedSchedule);
        /// <summary>
        /// Never returns null: with nothing selected it creates a placeholder with ScheduleDateTime
        /// at GlobalConstants.MinimumDate and IsSystem false, and that placeholder is what the
        /// delete command sends if the user picked nothing.
        /// </summary>
        public DOAdminBackupSchedule SelectedSchedule
        {
            get
            {
                if (_selectedSchedule == null)
                {
                    _selectedSchedule = new DOAdminBackupSchedule();
                    _selectedSchedule.ScheduleDateTime = GlobalConstants.MinimumDate;
                    _selectedSchedule.IsSystem = false;
                }

                return _selectedSchedule;
            }
            set
            {
                if (_selectedSchedule == value)
                {
                    return;
                }
                _selectedSchedule = value;
                NotifyPropertyChanged(_selectedScheduleEventArgs);
            }
        }

        #endregion

        #region AddScheduleCommand

        private bool CanExecuteAddScheduleCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> AddScheduleCommand { get; private set; }

        /// <summary>
        /// Days are processed Monday to Sunday with one server call each; an exception partway
        /// jumps to the catch, so days sent earlier may already be saved while AllSchedules is not
        /// reloaded.
        /// </summary>
        private void ExecuteAddScheduleCommand()
        {
            try
            {
                bool wasAdded = false;
                bool anyBackups = false;

                // if checkall is true then it doesn't matter whether the other checkbox has been checked
                // since ckeckall is true then it means all other checkboxes have been set to true

                if (IsMonday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Monday, ref wasAdded, ref anyBackups);
                }

                if (IsTuesday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Tuesday, ref wasAdded, ref anyBackups);
                }

                if (IsWednesday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Wednesday, ref wasAdded, ref anyBackups);
                }

                if (IsThursday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Thursday, ref wasAdded, ref anyBackups);
                }

                if (IsFriday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Friday, ref wasAdded, ref anyBackups);
                }

                if (IsSaturday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Saturday, ref wasAdded, ref anyBackups);
                }

                if (IsSunday)
                {
                    ActualAddBackupSchedule(DayOfWeek.Sunday, ref wasAdded, ref anyBackups);
                }

                // anyBackups stays false only when no day is checked. wasAdded is true if at least
                // one day was added, so the success message also appears when other days already
                // existed or failed.
                if (anyBackups)
                {
                    if (wasAdded)
                    {
                        AllSchedules = CurrentClientHelper.ClientAdmin.GetAdminBackupSchedulesByUser();
                        _messageBoxService.ShowInformation("Backup schedule added.");
                    }
                    else
                    {
                        _messageBoxService.ShowInformation("Backup schedule exists already or could not be added.");
                    }
                }
                else
                {
                    _messageBoxService.ShowInformation("Select a backup first.");
                }
            }
            catch (Exception ex)
            {
                // Unlike a generic text, the exception's own message is shown to the user, and it
                // is also logged under the SQL category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SQLException);
            }
        }

        /// <summary>
        /// Sets anyBackups to true on every call and only ever moves wasAdded from false to true,
        /// so the caller gets an OR across all checked days; a non-null result from the server call
        /// counts as added.
        /// </summary>
        private void ActualAddBackupSchedule(DayOfWeek scheduleDay, ref bool wasAdded, ref bool anyBackups)
        {
            anyBackups = true;

            // first ensure that date value is the minimum date
            // then assign the selected hours
            DateTime monday = new DateTime();
            monday = GlobalConstants.MinimumDate;
            // Starting each schedule from MinimumDate keeps the stored date within the six days
            // after it, so the weekday and the hour are the only parts that differ between
            // schedules.
            monday = monday.AddHours(Convert.ToDouble(SelectedTime.Hours));

            // move the date forward to the selected day of the week
            int daysToAdd = DaysToAdd(monday.DayOfWeek, scheduleDay);
            // Example: if MinimumDate fell on a Saturday (6) and the target were Tuesday (2),
            // DaysToAdd would return 2 - 6 + 7 = 3, moving the date three days forward to Tuesday
            // at the selected hour.
            monday = monday.AddDays(daysToAdd);

            // now add backup schedule
            var schedule = new DOAdminBackupSchedule();
            schedule.ScheduleDateTime = monday;
            schedule.IsSystem = false;

            var added = CurrentClientHelper.ClientAdmin.AddAdminBackupSchedule(schedule);

            if (!wasAdded)
            {
                wasAdded = (added != null);
            }
        }

        /// <summary>
        /// Returns how many days forward from CurrentDay reach DesiredDay, in the range 0 to 6,
        /// using DayOfWeek values Sunday = 0 to Saturday = 6; the same day gives 0. Example:
        /// Wednesday (3) to Monday (1) gives -2, wrapped to 5.
        /// </summary>
        private int DaysToAdd(DayOfWeek CurrentDay, DayOfWeek DesiredDay)
        {
            int daysToAdd = (int)DesiredDay - (int)CurrentDay;

            if (daysToAdd < 0)
            {
                daysToAdd += 7;
            }

            return daysToAdd;
        }
        #endregion

        #region DeleteScheduleCommand

        private bool CanExecuteDeleteScheduleCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DeleteScheduleCommand { get; private set; }

        private void ExecuteDeleteScheduleCommand()
        {
            try
            {
                bool wasDeleted = false;

                // A false result shows a message and leaves the list as it is; only a true result
                // reloads AllSchedules from the server.
                wasDeleted = CurrentClientHelper.ClientAdmin.DeleteAdminBackupSchedule(SelectedSchedule, false);

                if (!wasDeleted)
                {
                    _messageBoxService.ShowInformation("Backup schedule does not exist or could not be deleted.");
                }
                else
                {
                    AllSchedules = CurrentClientHelper.ClientAdmin.GetAdminBackupSchedulesByUser();
                }
            }
            catch (Exception ex)
            {
                // As in the add handler, the exception text is shown and logged, and the list is
                // not reloaded.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SQLException);
            }
        }
        #endregion
    }
}
