using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    public partial class DOUser
    {
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string ClearPassword { get; set; }
    }
}
