using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>The last number the server generated of a sequence.</summary>
    [DataContract]
    public class DOAuditNum
    {
        [DataMember] public AuditNumType AuditNumType { get; set; }
        [DataMember] public int AuditNum { get; set; }
    }
}
