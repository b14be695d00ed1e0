using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A member of staff; a user logs in as one.</summary>
    [DataContract]
    public class DOStaffMember
    {
        [DataMember] public bool IsReadOnly { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public string StaffCode { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DOUser User { get; set; }
    }
}
