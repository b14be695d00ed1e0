using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A fixed choice of a lookup that the program defines; Member is its value.</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public LookupInternal LookupType { get; set; }
        [DataMember] public int Member { get; set; }
    }
}
