using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>What every form of a staff member record carries.</summary>
    [DataContract]
    public class DOStaffMemberBase
    {
    }
}
