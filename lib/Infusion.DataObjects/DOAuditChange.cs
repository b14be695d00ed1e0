using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A change of one field of an entity, kept in its change log.</summary>
    [DataContract]
    public class DOAuditChange
    {
        [DataMember] public InfusionEntity Entity { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public AuditChangeEntityKey AuditKey { get; set; }
        [DataMember] public string AuditDesc { get; set; }
        [DataMember] public string OldValue { get; set; }
        [DataMember] public string NewValue { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
    }
}
