using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A member of staff; User is the login it may have.</summary>
    [DataContract]
    public class DOStaffMember
    {
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public string StaffCode { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DOUser User { get; set; }
    }
}
