using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A staff member.</summary>
    [DataContract]
    public class DOStaffMember
    {
        [DataMember] public bool IsReadOnly { get; set; }
    }
}
