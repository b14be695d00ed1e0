using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>An asset.</summary>
    [DataContract]
    public class DOAsset : DOBase
    {
        [DataMember] public int AssetID { get; set; }
    }
}
