using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A field that a message template of a kind can hold.</summary>
    [DataContract]
    public class DOTemplateField
    {
        [DataMember] public TemplateTypes TemplateType { get; set; }
    }
}
