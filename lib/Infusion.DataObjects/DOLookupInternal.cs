using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of a list that the program itself defines (depreciation methods...).</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public LookupInternal LookupType { get; set; }
        [DataMember] public int Member { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
