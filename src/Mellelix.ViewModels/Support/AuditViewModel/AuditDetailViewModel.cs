/*
 * Holds the single event log entry shown in an event-detail view and raises a change notification
 * whenever a different entry is assigned.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Cinch;

namespace Infusion.ViewModels
{
    [ExportViewModel("AuditDetailViewModel", true)]
    public class AuditDetailViewModel : InfViewModelBase
    {
        private DOEventLog _selectedEvent;
        public static readonly PropertyChangedEventArgs _selectedEventEventArgs =
            ObservableHelper.CreateArgs<AuditViewModel>(x => x.SelectedEvent);

        public AuditDetailViewModel()
        {
            DisplayName = "View Event Detail";
            // The title and the floating flag are fixed for every instance.
            base.IsFloat = true;
        }

        public DOEventLog SelectedEvent
        {
            get { return _selectedEvent; }
            set
            {
                // Assigning the entry already held returns early, so no notification is raised.
                if ((_selectedEvent == value))
                {
                    return;
                }
                _selectedEvent = value;
                NotifyPropertyChanged(_selectedEventEventArgs);
            }
        }
    }
}
