using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member as a list shows them.</summary>
    [DataContract]
    public class DOStaffResult
    {
        [DataMember] public int StaffMemberID { get; set; }
    }
}
