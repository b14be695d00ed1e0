using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A contact associated with an entity (a customer, ...).</summary>
    [DataContract]
    public class DOAssociatedContact
    {
        [DataMember] public AssociatedContactType ContactType { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public int ContactDetailID { get; set; }
    }
}
