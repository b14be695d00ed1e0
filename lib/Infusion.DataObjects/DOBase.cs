using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>Base of the data objects that a screen edits in place: the edit can be kept or undone.</summary>
    [DataContract]
    public abstract class DOBase : IEditableObject
    {
        private object _beforeEdit;

        /// <summary>Changed on the client and not yet saved.</summary>
        [DataMember] public bool IsDirty { get; set; }

        public void BeginEdit()
        {
            _beforeEdit = MemberwiseClone();
        }

        public void EndEdit()
        {
            _beforeEdit = null;
        }

        /// <summary>Puts back the values the object had when the edit began.</summary>
        public void CancelEdit()
        {
            if (_beforeEdit == null)
                return;
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(this, property.GetValue(_beforeEdit, null), null);
            }
            _beforeEdit = null;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, args);
        }
    }
}
