using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>An entry of a system lookup list: a member of an enum (Member) with its description.</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public int Collection { get; set; }
        [DataMember] public int Member { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
