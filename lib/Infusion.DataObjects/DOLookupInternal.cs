using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of one of the program's own lookup lists.</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public LookupInternal InternalType { get; set; }
        [DataMember] public int Member { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
