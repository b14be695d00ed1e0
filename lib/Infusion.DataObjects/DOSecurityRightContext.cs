using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The permissions of a security group or user.</summary>
    [DataContract]
    public class DOSecurityRightContext
    {
        [DataMember] public List<DOSecurityRight> SecurityRights { get; set; }
    }
}
