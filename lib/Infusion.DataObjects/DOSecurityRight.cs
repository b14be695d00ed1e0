using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>One permission of a security group or user: the right's name ("Staff.Manage.Add") and whether it is given.</summary>
    [DataContract]
    public class DOSecurityRight
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public bool Allowed { get; set; }
    }
}
