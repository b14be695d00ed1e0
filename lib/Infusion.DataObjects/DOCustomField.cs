using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A field that users add to the records of an entity kind (of fixed assets, per asset type).</summary>
    [DataContract]
    public class DOCustomField
    {
        [DataMember] public int CustomFieldID { get; set; }
        [DataMember] public InfusionEntity Entity { get; set; }
        [DataMember] public int FixedAssetTypeID { get; set; }
        [DataMember] public string FieldDisplayName { get; set; }
        [DataMember] public CustomFieldType FieldType { get; set; }
        [DataMember] public bool HasLookup { get; set; }
        [DataMember] public string LookupValues { get; set; }
        [DataMember] public double Sequence { get; set; }
        [DataMember] public bool ShowOnLists { get; set; }
        [DataMember] public bool IsDisplayable { get; set; }
    }
}
