using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>An entry of one of the company's lookup lists.</summary>
    [DataContract]
    public class DOLookupExternal
    {
        [DataMember] public LookupExternal ExternalType { get; set; }
        [DataMember] public int LookupID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string CustomField1 { get; set; }
    }
}
