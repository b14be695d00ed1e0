using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>One application setting of the company, by name.</summary>
    [DataContract]
    public class DOPreference
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
    }
}
