using System.ComponentModel;
using System.ComponentModel.Composition;
using Mellelix.CommonUtilities.Exceptions;
using Mellelix.CommonUtilities.Helpers;
using Mellelix.DataObjects;
using Mellelix.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;
using Cinch;

namespace Mellelix.ViewModels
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
            base.IsFloat = true;
        }

        public DOEventLog SelectedEvent
        {
            get { return _selectedEvent; }
            set
            {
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
