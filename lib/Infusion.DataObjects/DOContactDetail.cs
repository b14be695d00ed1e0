using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The name and address of a person or business.</summary>
    [DataContract]
    public class DOContactDetail
    {
    }
}
