using System.Runtime.Serialization;
using Infusion.DataObjects.Staff;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        [DataMember] public DOStaffMember StaffMember { get; set; }
        [DataMember] public DOLicence Licence { get; set; }
        [DataMember] public DODatabase CurrentDatabase { get; set; }
    }
}
