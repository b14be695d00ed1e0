using System;

namespace Infusion.BusinessUtilities.Events
{
    /// <summary>Hands the data object that an event is about to its handlers.</summary>
    public class DataObjectEventArgs : EventArgs
    {
        public DataObjectEventArgs(object dataObject)
        {
            DataObject = dataObject;
        }

        public object DataObject { get; private set; }
    }
}
