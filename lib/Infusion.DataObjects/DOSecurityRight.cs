using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>One permission of a security group or user.</summary>
    [DataContract]
    public class DOSecurityRight
    {
    }
}
