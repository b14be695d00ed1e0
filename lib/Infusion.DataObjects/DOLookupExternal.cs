using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of a lookup list that the users keep (customer groups, regions...).</summary>
    [DataContract]
    public class DOLookupExternal
    {
        [DataMember] public int LookupID { get; set; }
        [DataMember] public LookupExternal Collection { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
