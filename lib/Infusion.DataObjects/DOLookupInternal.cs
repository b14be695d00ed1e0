using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of one of the server's fixed lookup lists (Category).</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public int LookupID { get; set; }
        [DataMember] public LookupInternal Category { get; set; }
        [DataMember] public int Member { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
