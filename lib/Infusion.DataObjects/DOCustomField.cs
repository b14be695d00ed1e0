using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A field that the users add to a kind of record.</summary>
    [DataContract]
    public class DOCustomField
    {
        [DataMember] public InfusionEntity Entity { get; set; }
        [DataMember] public bool IsDisplayable { get; set; }
    }
}
