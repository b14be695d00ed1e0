using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A contact kept for a record (of a customer, for one).</summary>
    [DataContract]
    public class DOAssociatedContact
    {
        [DataMember] public int AssociatedContactID { get; set; }
        [DataMember] public AssociatedContactType Type { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public int ContactDetailID { get; set; }
        [DataMember] public DOContactDetail ContactDetailObject { get; set; }
    }
}
