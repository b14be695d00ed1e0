using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUser
    {
        [DataMember] public string Username { get; set; }
        [DataMember] public bool IsSuperUser { get; set; }
    }
}
