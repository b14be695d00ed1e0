using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        /// <summary>The logged-in user's permissions.</summary>
        [DataMember] public DOSecurityRightContext SecurityRightContext { get; set; }
    }
}
