using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The value of a custom field on one record.</summary>
    [DataContract]
    public class DOCustomFieldValue
    {
        [DataMember] public DOCustomField CustomField { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public string Error { get; set; }
    }
}
