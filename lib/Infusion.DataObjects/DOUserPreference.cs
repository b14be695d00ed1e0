using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>One preference of a user, by its constant name ("Cashbook.ModuleColour").</summary>
    [DataContract]
    public class DOUserPreference
    {
        [DataMember] public string Constant { get; set; }
        [DataMember] public string Value { get; set; }
    }
}
