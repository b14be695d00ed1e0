/*
 * Holds the title, text and type of one toast notification for binding. Each settable property
 * stores its value and raises PropertyChanged only when the value differs, using event args built
 * once per class. ImageSource has no setter and is worked out from NotificationType on every read,
 * so it always reflects the current type.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;

using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels.MainVMs.Common
{
    public class ToastNotificationViewModel : InfViewModelBase
    {
        #region Notification Title

        private String _notificationTitle;
        /// <summary>
        /// Built once in a static field and reused by the setter, so a change does not build new
        /// args each time.
        /// </summary>
        public static readonly PropertyChangedEventArgs _notificationTitleEventArgs =
                                          InfObservableHelper.CreateArgs<ToastNotificationViewModel>(x => x.NotificationTitle);

        public String NotificationTitle
        {
            get { return _notificationTitle; }

            set
            {
                // String equality compares content, so assigning an equal string does not raise a
                // notification.
                if (_notificationTitle == value) return;

                _notificationTitle = value;
                NotifyPropertyChanged(_notificationTitleEventArgs);
            }
        }

        #endregion

        #region Notification Text

        private String _notificationText;
        public static readonly PropertyChangedEventArgs _notificationTextEventArgs =
                                          InfObservableHelper.CreateArgs<ToastNotificationViewModel>(x => x.NotificationText);

        public String NotificationText
        {
            get { return _notificationText; }

            set
            {
                if (_notificationText == value) return;

                _notificationText = value;
                NotifyPropertyChanged(_notificationTextEventArgs);
            }
        }

        #endregion

        #region Notification Type

        private NotificationType _notificationType;
        public static readonly PropertyChangedEventArgs _notificationTypeEventArgs =
                                          InfObservableHelper.CreateArgs<ToastNotificationViewModel>(x => x.NotificationType);

        public NotificationType NotificationType
        {
            get { return _notificationType; }

            set
            {
                // Enum values compare by value, so setting the same type again raises nothing.
                if (_notificationType == value) return;

                _notificationType = value;
                NotifyPropertyChanged(_notificationTypeEventArgs);
            }
        }

        #endregion

        #region Image Source

        /// <summary>
        /// Overwritten on every read of ImageSource, so it only ever holds the last path computed.
        /// </summary>
        private String _imageSource;
        public String ImageSource
        {
            get
            {
                // Update gets its own image path; News and Important fall through to the default,
                // so they and any other value share the second path.
                switch (NotificationType)
                {
                    case NotificationType.Update:

                        _imageSource = @"/Resources/Images/Common/ArrowDown-Update.png";

                        break;

                        
                    case NotificationType.News:

                    case NotificationType.Important:

                    default:

                        _imageSource = @"/Resources/Images/Common/chat_exclamation.png";

                        break;
                }

                // Reading this property has no side effect apart from storing the path in the
                // backing field.
                return _imageSource;
            }
        }

        public static readonly PropertyChangedEventArgs _imageSourceEventArgs =
                                          InfObservableHelper.CreateArgs<ToastNotificationViewModel>(x => x.ImageSource);
        #endregion

        #region Constructor

        /// <summary>
        /// Every field starts at its default: both strings null and NotificationType at the enum's
        /// zero value.
        /// </summary>
        public ToastNotificationViewModel() { }

        #endregion

    }
}
