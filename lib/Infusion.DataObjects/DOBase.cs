using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>Base of the data objects: an edit that a dialog can keep (EndEdit) or undo (CancelEdit).</summary>
    [DataContract]
    public abstract class DOBase : IEditableObject
    {
        private object _beforeEdit;

        public void BeginEdit()
        {
            _beforeEdit = MemberwiseClone();
        }

        public void EndEdit()
        {
            _beforeEdit = null;
        }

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
    }
}
