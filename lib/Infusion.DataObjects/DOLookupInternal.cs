using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A choice of a list that the program keeps itself.</summary>
    [DataContract]
    public class DOLookupInternal
    {
        [DataMember] public LookupInternal Collection { get; set; }
        [DataMember] public int Member { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int LookupID { get; set; }
    }
}
