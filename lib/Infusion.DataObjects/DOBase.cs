using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The base of the data objects that a screen can show the change log of.</summary>
    [DataContract]
    public abstract class DOBase
    {
    }
}
