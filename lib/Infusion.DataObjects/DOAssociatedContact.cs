/*
 * Ties a contact detail to a record as a serializable data contract, along with its custom field
 * values and its active, deleted and version members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A contact kept for a record (of a customer, for one).</summary>
    [DataContract]
    public class DOAssociatedContact
    {
        [DataMember] public int AssociatedContactID { get; set; }
        [DataMember] public AssociatedContactType AssociatedContactType { get; set; }
        [DataMember] public int EntityID { get; set; }
        /// <summary>
        /// ContactDetailID and ContactDetailObject are separate members, so setting one does not
        /// change the other.
        /// </summary>
        [DataMember] public int ContactDetailID { get; set; }
        [DataMember] public DOContactDetail ContactDetailObject { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFieldValues { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public int Version { get; set; }
    }
}
