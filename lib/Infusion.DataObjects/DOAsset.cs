using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>An asset of the company.</summary>
    [DataContract]
    public class DOAsset : DOBase
    {
        [DataMember] public int AssetID { get; set; }
    }
}
