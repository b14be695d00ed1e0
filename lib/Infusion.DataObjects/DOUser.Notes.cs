using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    public partial class DOUser
    {
        [DataMember] public bool IsSuperUser { get; set; }
        [DataMember] public bool IsSysAdmin { get; set; }
    }
}
