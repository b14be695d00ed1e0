using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The contact details (address, phone) of an entity.</summary>
    [DataContract]
    public class DOContactDetail
    {
    }
}
