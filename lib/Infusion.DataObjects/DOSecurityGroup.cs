using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>A security group: users in it share its permissions.</summary>
    [DataContract]
    public class DOSecurityGroup
    {
        [DataMember] public int SecurityGroupID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
