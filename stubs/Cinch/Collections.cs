// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;

namespace Cinch
{
    /// <summary>An ObservableCollection that takes many items with one change notification.</summary>
    public class AddRangeObservableCollection<T> : ObservableCollection<T>
    {
        public AddRangeObservableCollection()
        {
        }

        public AddRangeObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>The items, where a collection that announces its changes on its dispatcher is wanted.</summary>
        public static implicit operator DispatcherNotifiedObservableCollection<T>(AddRangeObservableCollection<T> items)
        {
            return items == null ? null : new DispatcherNotifiedObservableCollection<T>(items);
        }
    }

    /// <summary>An ObservableCollection whose changes are announced on the thread (dispatcher) that made it.</summary>
    public class DispatcherNotifiedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public DispatcherNotifiedObservableCollection()
        {
        }

        public DispatcherNotifiedObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_dispatcher.CheckAccess())
                base.OnCollectionChanged(e);
            else
                _dispatcher.Invoke(new System.Action(() => base.OnCollectionChanged(e)));
        }
    }
}
