using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Each import gets a fresh instance (NonShared). Every dialog therefore starts with both dates
    /// at the sentinel, all enable flags false, and OK disabled.
    /// </summary>
    [ExportViewModel("HoldQueuedEmailRangeViewModel", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HoldQueuedEmailRangeViewModel : InfViewModelBase
    {
        public HoldQueuedEmailRangeViewModel()
        {
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand,
              x => ExecuteCancelCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand,
              x => ExecuteOKCommand());
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute ok command.
        /// </summary>
        /// <value><c>true</c> if this instance can execute ok command; otherwise, <c>false</c>.</value>
        private bool CanExecuteOKCommand
        {
            // OK depends only on whether Hold or UnHold has ever changed. It does not depend on
            // the dates.
            get { return CanExecuteOK(); }
        }
        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>
        public SimpleCommand<object, object> OKCommand { get; private set; }


        /// <summary>
        /// Executes the OK command.
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                // True tells the view the popup was accepted. Cancel passes false.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can execute cancel command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute cancel command; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteCancelCommand
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public SimpleCommand<object, object> CancelCommand { get; private set; }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                CloseActivePopUpCommand.Execute(false);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Default);
            }
        }

        /// <summary>
        /// Get / Set FromDate property.
        /// </summary>
        #region FromDate

        /// <summary>
        /// FromDate value
        /// </summary>
        private DateTime _fromDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// PropertyChangedEventArgs for FromDate property
        /// </summary>
        public static readonly PropertyChangedEventArgs _fromDateEventArgs =
            InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.FromDate);

        /// <summary>
        /// FromDate property
        /// </summary>
        public virtual DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                if (_fromDate == value)
                {
                    return;
                }
                _fromDate = value;
                NotifyPropertyChanged(_fromDateEventArgs);

                // Choosing a From date unlocks the To date. Nothing in this class turns it off
                // again, even if FromDate is later reset.
                IsToDateEnabled = true;
            }
        }

        #endregion FromDate

        /// <summary>
        /// Get / Set ToDate property.
        /// </summary>
        #region ToDate

        /// <summary>
        /// ToDate value
        /// </summary>
        private DateTime _toDate = GlobalConstants.MinimumDate;

        /// <summary>
        /// PropertyChangedEventArgs for ToDate property
        /// </summary>
        public static readonly PropertyChangedEventArgs _toDateEventArgs =
            InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.ToDate);

        /// <summary>
        /// ToDate property
        /// </summary>
        public virtual DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                if (_toDate == value)
                {
                    return;
                }
                _toDate = value;
                NotifyPropertyChanged(_toDateEventArgs);

                // Choosing a To date makes both Hold and UnHold selectable. As with
                // IsToDateEnabled, these flags are never cleared here.
                IsHoldEnabled = true;
                IsUnHoldEnabled = true;
            }
        }

        #endregion ToDate

        /// <summary>
        /// Get / Set IsToDateEnabled property.
        /// </summary>
        #region IsToDateEnabled

        /// <summary>
        /// IsToDateEnabled value
        /// </summary>
        private bool _isToDateEnabled;

        /// <summary>
        /// PropertyChangedEventArgs for IsToDateEnabled property
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _isToDateEnabledEventArgs = InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.IsToDateEnabled);

        /// <summary>
        /// IsToDateEnabled property
        /// </summary>
        public virtual bool IsToDateEnabled
        {
            get { return _isToDateEnabled; }
            set
            {
                if (_isToDateEnabled == value)
                {
                    return;
                }
                _isToDateEnabled = value;
                NotifyPropertyChanged(_isToDateEnabledEventArgs);
            }
        }

        #endregion IsToDateEnabled

        /// <summary>
        /// This becomes true the first time Hold or UnHold changes and is never set back to false.
        /// Once OK is enabled, it stays enabled for the life of the instance.
        /// </summary>
        private bool _canExecute;

        /// <summary>
        /// Get / Set IsHoldEnabled property.
        /// </summary>
        #region IsHoldEnabled

        /// <summary>
        /// IsHoldEnabled value
        /// </summary>
        private bool _isHoldEnabled;

        /// <summary>
        /// PropertyChangedEventArgs for IsHoldEnabled property
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _isHoldEnabledEventArgs = InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.IsHoldEnabled);

        /// <summary>
        /// IsHoldEnabled property
        /// </summary>
        public virtual bool IsHoldEnabled
        {
            get { return _isHoldEnabled; }
            set
            {
                if (_isHoldEnabled == value)
                {
                    return;
                }
                _isHoldEnabled = value;
                NotifyPropertyChanged(_isHoldEnabledEventArgs);
            }
        }

        #endregion IsHoldEnabled

        /// <summary>
        /// Get / Set IsUnHoldEnabled property.
        /// </summary>
        #region IsUnHoldEnabled

        /// <summary>
        /// IsUnHoldEnabled value
        /// </summary>
        private bool _isUnHoldEnabled;

        /// <summary>
        /// PropertyChangedEventArgs for IsUnHoldEnabled property
        /// </summary>
        public static readonly PropertyChangedEventArgs _isUnHoldEnabledEventArgs =
            InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.IsUnHoldEnabled);

        /// <summary>
        /// IsUnHoldEnabled property
        /// </summary>
        public virtual bool IsUnHoldEnabled
        {
            get { return _isUnHoldEnabled; }
            set
            {
                if (_isUnHoldEnabled == value)
                {
                    return;
                }
                _isUnHoldEnabled = value;
                NotifyPropertyChanged(_isUnHoldEnabledEventArgs);
            }
        }

        #endregion IsUnHoldEnabled

        /// <summary>
        /// Get / Set Hold property.
        /// </summary>
        #region Hold

        /// <summary>
        /// Hold value
        /// </summary>
        private bool _hold;

        /// <summary>
        /// PropertyChangedEventArgs for Hold property
        /// </summary>
        public static readonly PropertyChangedEventArgs _holdEventArgs =
            InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.Hold);

        /// <summary>
        /// Hold property
        /// </summary>
        public virtual bool Hold
        {
            get
            {
                return _hold;
            }
            set
            {
                // This guard also ends the mutual clearing between Hold and UnHold. Without it,
                // the two setters could call each other indefinitely.
                if (_hold == value)
                {
                    return;
                }
                _hold = value;
                NotifyPropertyChanged(_holdEventArgs);

                // Any change enables OK, including a change to false.
                _canExecute = true;

                // Hold and UnHold are mutually exclusive. Setting Hold true while UnHold is true
                // sets UnHold false. UnHold's setter then sees false and leaves Hold alone, so the
                // recursion stops after one step.
                if (_hold)
                    UnHold = false;
            }
        }

        #endregion Hold

        /// <summary>
        /// Get / Set UnHold property.
        /// </summary>
        #region UnHold

        /// <summary>
        /// UnHold value
        /// </summary>
        private bool _unHold;

        /// <summary>
        /// PropertyChangedEventArgs for UnHold property
        /// </summary>
        public static readonly PropertyChangedEventArgs _unHoldEventArgs =
            InfObservableHelper.CreateArgs<HoldQueuedEmailRangeViewModel>(x => x.UnHold);

        /// <summary>
        /// UnHold property
        /// </summary>
        public virtual bool UnHold
        {
            get
            {
                return _unHold;
            }
            set
            {
                if (_unHold == value)
                {
                    return;
                }
                _unHold = value;
                NotifyPropertyChanged(_unHoldEventArgs);

                _canExecute = true;

                // This mirrors Hold's setter: turning UnHold on clears Hold, and the cleared
                // setter does not call back.
                if (_unHold)
                    Hold = false;
            }
        }

        #endregion UnHold

        private bool CanExecuteOK()
        {
            return _canExecute;
        }
    }
}
