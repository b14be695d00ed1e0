/*
 * Data contract for a staff search row: code and number, first and last names, personal and
 * business email, and the contact detail number. That is enough to list a member without loading a
 * full DOStaffMember.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member as a search lists them.</summary>
    [DataContract]
    public class DOStaffResult : DOBase
    {
        [DataMember] public string StaffCode { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string EmailPersonal { get; set; }
        [DataMember] public string EmailBusiness { get; set; }
        [DataMember] public int ContactDetailID { get; set; }
    }
}
