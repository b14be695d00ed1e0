using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A group that assets are kept in.</summary>
    [DataContract]
    public class DOFixedAssetGroup
    {
        [DataMember] public int FixedAssetGroupID { get; set; }
        [DataMember] public string GroupName { get; set; }
    }
}
