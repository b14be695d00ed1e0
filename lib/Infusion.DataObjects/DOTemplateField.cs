using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>A field that a message template of a kind (a TemplateTypes value) can hold.</summary>
    [DataContract]
    public class DOTemplateField
    {
        [DataMember] public int TemplateType { get; set; }
    }
}
