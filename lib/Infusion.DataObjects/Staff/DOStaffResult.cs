using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member as a search lists them.</summary>
    [DataContract]
    public class DOStaffResult
    {
        [DataMember] public string StaffCode { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
    }
}
