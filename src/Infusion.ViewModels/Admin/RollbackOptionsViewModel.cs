/*
 * Edits the rollback backup settings, a cap limit and a frequency, and rebuilds the system backup
 * schedules from them. Both lookup lists and both selected values are loaded lazily from the
 * server on first read. Saving writes the two values into the application settings, disables the
 * command, and then on a BackgroundWorker deletes every system schedule and adds a new weekly set
 * built by AddRollbackSchedules. The completion handler reports any error and enables saving
 * again, while the "saved" message is shown as soon as the worker starts.
 */
using System;
using System.Collections.Generic;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    [ExportViewModel("RollbackOptionsViewModel", true)]
    public class RollbackOptionsViewModel : InfViewModelBase
    {
        public static readonly PropertyChangedEventArgs _nameEventArgs3 = ObservableHelper.CreateArgs<ConnectedUsersViewModel>(x => x.ConnectedUsers);

        private List<DOLookupInternal> _rollbackCapLimits;
        public static readonly PropertyChangedEventArgs _rollbackCapLimitsEventArgs = ObservableHelper.CreateArgs<RollbackOptionsViewModel>(x => x.RollbackCapLimits);

        private List<DOLookupInternal> _rollbackFrequencies;
        public static readonly PropertyChangedEventArgs _rollbackFrequenciesEventArgs = ObservableHelper.CreateArgs<RollbackOptionsViewModel>(x => x.RollbackFrequencies);

        private int _selectedCapLimit;
        public static readonly PropertyChangedEventArgs _selectedCapLimitEventArgs = ObservableHelper.CreateArgs<RollbackOptionsViewModel>(x => (object)x.SelectedCapLimit);

        private int _selectedFrequencyID;
        public static readonly PropertyChangedEventArgs _selectedFrequencyIDEventArgs = ObservableHelper.CreateArgs<RollbackOptionsViewModel>(x => (object)x.SelectedFrequencyID);

        private bool _canSavePref = true;
        public static readonly PropertyChangedEventArgs _canSavePrefEventArgs = ObservableHelper.CreateArgs<RollbackOptionsViewModel>(x => (object)x.CanSavePref);

        public RollbackOptionsViewModel() : base() 
        {
            this.SaveRollbackPrefsCommand = new SimpleCommand<object, object>(
                x => CanExecuteSaveRollbackPrefsCommand, x => ExecuteSaveRollbackPrefsCommand());
        }

        public List<DOLookupInternal> RollbackCapLimits
        {
            get 
            {
                if (this._rollbackCapLimits == null)
                {
                    // Fetched once on first read and cached; the setter can replace the list and
                    // raises a change notification.
                    this._rollbackCapLimits = this.CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.RollbackCapLimit);
                }
                return this._rollbackCapLimits;
            }
            set 
            {
                if (this._rollbackCapLimits == value) return;
                this._rollbackCapLimits = value;
                base.NotifyPropertyChanged(_rollbackCapLimitsEventArgs);
            }
        }

        public List<DOLookupInternal> RollbackFrequencies
        {
            get
            {
                if (this._rollbackFrequencies == null)
                {
                    this._rollbackFrequencies = this.CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.RollbackFrequency);
                }
                return this._rollbackFrequencies;
            }
            set
            {
                if (this._rollbackFrequencies == value) return;
                this._rollbackFrequencies = value;
                base.NotifyPropertyChanged(_rollbackFrequenciesEventArgs);
            }
        }

        public int SelectedCapLimit
        {
            get
            {
                // Zero means not yet loaded, so the stored setting is read on first access; if the
                // stored value itself parses to 0, it is read again on each access.
                if (this._selectedCapLimit == 0)
                {
                    DOApplicationSettingContext data = this.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                    string rcl = data.System_RollbackCapLimit;
                    if (!String.IsNullOrWhiteSpace(rcl))
                    {
                        // Convert.ToInt32 throws on a non-numeric stored value, so a bad setting
                        // surfaces as an exception from this getter.
                        this._selectedCapLimit = Convert.ToInt32(rcl.Trim());
                    }
                    else 
                    {
                        // Used when no cap limit has been stored yet.
                        this._selectedCapLimit = 3; // default it to 3
                    }
                }
                return this._selectedCapLimit;
            }
            set
            {
                if (this._selectedCapLimit == value) return;
                this._selectedCapLimit = value;
                base.NotifyPropertyChanged(_selectedCapLimitEventArgs);
            }
        }

        public int SelectedFrequencyID
        {
            get
            {
                // Follows the same zero-means-unloaded rule as SelectedCapLimit, reading the
                // frequency ID from the application settings.
                if (this._selectedFrequencyID == 0)
                {
                    DOApplicationSettingContext data = this.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                    string rcl = data.System_RollbackFrequencyID;
                    if (!String.IsNullOrWhiteSpace(rcl))
                    {
                        this._selectedFrequencyID = Convert.ToInt32(rcl.Trim());
                    }
                    else
                    {
                        // ID 1 maps to 24 schedules per day in NumberSchedulesPerDay.
                        this._selectedFrequencyID = 1; // default it to 24 times a day
                    }
                }
                return this._selectedFrequencyID;
            }
            set
            {
                if (this._selectedFrequencyID == value) return;
                this._selectedFrequencyID = value;
                base.NotifyPropertyChanged(_selectedFrequencyIDEventArgs);
            }
        }

        public bool CanSavePref
        {
            get
            {
                return this._canSavePref;
            }
            set
            {
                if (this._canSavePref == value)
                {
                    return;
                }

                this._canSavePref = value;
                base.NotifyPropertyChanged(_canSavePrefEventArgs);
            }
        }

        private bool CanExecuteSaveRollbackPrefsCommand
        {
            get
            {
                // Saving is blocked while a previous save's schedule rebuild is still running on
                // the worker.
                return this.CanSavePref;
            }
        }

        public SimpleCommand<Object, Object> SaveRollbackPrefsCommand
        {
            get;
            private set;
        }

        private void ExecuteSaveRollbackPrefsCommand()
        {
            const string ROLLBACK_PREFS_SAVE_INFO = "Rollback preferences saved.";

            try
            {
                // Save prefs
                DOApplicationSettingContext data = this.CurrentClientHelper.ClientSecurity.GetApplicationSettingsContext();
                // The getters load defaults first, so an untouched form saves the stored or
                // default values, not zero.
                data.System_RollbackFrequencyID = Convert.ToString(this.SelectedFrequencyID);
                data.System_RollbackCapLimit = Convert.ToString(this.SelectedCapLimit);
                this.CurrentClientHelper.ClientSecurity.SaveApplicationSettings(data);
                // Disabling the command first stops a second save from starting a parallel
                // schedule rebuild.
                this.CanSavePref = false; // disable UI

                // Reset system schedules
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(
                    delegate(object s, DoWorkEventArgs e)
                    {
                        // Runs on a worker thread, so the server calls do not block the UI; only
                        // schedules flagged IsSystem are removed, and user schedules stay.
                        List<DOAdminBackupSchedule> all = this.CurrentClientHelper.ClientAdmin.GetAdminBackupScheduleAll();
                        foreach (DOAdminBackupSchedule dr in all)
                        {
                            if (dr.IsSystem)
                            {
                                this.CurrentClientHelper.ClientAdmin.DeleteAdminBackupSchedule(dr, true);
                            }
                        }
                        // New schedules are added only after all old system schedules are deleted,
                        // so old and new sets never mix.
                        AddRollbackSchedules();
                    }
                );
                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    delegate(object s, RunWorkerCompletedEventArgs e)
                    {
                        if (e.Error != null)
                        {
                            _messageBoxService.ShowError(e.Error.Message);
                            CurrentClientHelper.ClientAudit.LogException(e.Error, EventCategory.Uncategorized);
                        }
                        // Runs whether or not the rebuild failed, so the command is always enabled
                        // again after one attempt.
                        this.CanSavePref = true; 
                    }
                );
                bgw.RunWorkerAsync();
                // Shown right after the worker starts, so it confirms the saved settings, not the
                // finished schedule rebuild.
                _messageBoxService.ShowInformation(ROLLBACK_PREFS_SAVE_INFO);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Uncategorized);
            }
        }

        private void AddRollbackSchedules()
        {
            int perDay = this.NumberSchedulesPerDay();
            // The zero check guards the division. Every value from NumberSchedulesPerDay divides
            // 24 evenly, so times are spaced exactly: 3 per day gives 8, so hours 0, 8 and 16.
            int hourDivided = (perDay == 0) ? 0 : 24 / perDay;
            // Seven days of schedules are built as offsets from GlobalConstants.MinimumDate, which
            // makes one weekly pattern; 3 per day gives 21 schedules.
            for (int d = 0; d < 7; d++) // loop for 7 days (loop for week)
            {
                for (int h = 0; h < perDay; h++)
                {
                    DateTime job = default(DateTime);
                    job = GlobalConstants.MinimumDate;
                    job = job.AddHours(Convert.ToDouble(hourDivided * h));
                    // The hour offset is added before the day offset, and the hour offset is at
                    // most 23, so each job stays inside its own day.
                    job = job.AddDays(d);

                    DOAdminBackupSchedule rb = new DOAdminBackupSchedule();
                    rb.IsSystem = true;
                    rb.ScheduleDateTime = job;
                    this.CurrentClientHelper.ClientAdmin.AddAdminBackupSchedule(rb);                    
                }
            }
        }

        private int NumberSchedulesPerDay()
        {
            int result;
            // Maps the frequency lookup ID to a count per day; unknown IDs fall back to 24, the
            // same count as the default ID 1.
            switch (this.SelectedFrequencyID)
            {
                case 1: // 24 times a day
                    result = 24;
                    break;
                case 2: // 12 times a day
                    result = 12;
                    break;
                case 3: // 6 times a day
                    result = 6;
                    break;
                case 4: // 3 times a day
                    result = 3;
                    break;
                case 5: // 2 times a day
                    result = 2;
                    break;
                case 6: // once a day
                    result = 1;
                    break;
                default: // 24 times a day
                    result = 24;
                    break;
            }
            return result;
        }
    }
}
