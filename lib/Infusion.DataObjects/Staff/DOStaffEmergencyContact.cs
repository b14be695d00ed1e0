using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A person to contact about a member of staff in an emergency.</summary>
    [DataContract]
    public class DOStaffEmergencyContact : DOBase
    {
        [DataMember] public int StaffEmergencyContactID { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public DOContactDetail ContactDetail { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
