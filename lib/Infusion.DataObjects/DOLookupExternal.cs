using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A value of a lookup that the company keeps (a product price level, ...).</summary>
    [DataContract]
    public class DOLookupExternal
    {
        [DataMember] public int LookupID { get; set; }
        [DataMember] public LookupExternal LookupType { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
