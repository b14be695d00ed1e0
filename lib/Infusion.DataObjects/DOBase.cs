using System.ComponentModel;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>Base of a bindable data object: tells its view when a property changes.</summary>
    [DataContract]
    public abstract class DOBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, args);
        }
    }
}
