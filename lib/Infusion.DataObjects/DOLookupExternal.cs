using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of a list that the company keeps itself (cost centres, depreciation groups...).</summary>
    [DataContract]
    public class DOLookupExternal
    {
        [DataMember] public int LookupID { get; set; }
        [DataMember] public LookupExternal LookupType { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsSystem { get; set; }
    }
}
