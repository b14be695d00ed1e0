using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A value of a lookup that the program defines (a rounding level, ...).</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public LookupInternal LookupType { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
