using System.Runtime.Serialization;
using Infusion.DataObjects.Financials;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>The general-ledger codes that an asset type, location or type at a location posts to.</summary>
    [DataContract]
    public class DOFixedAssetGLCode : DOBase
    {
        [DataMember] public string AssetGLID { get; set; }
        [DataMember] public string AccumDepGLID { get; set; }
        [DataMember] public string ExpenseDepGLID { get; set; }
        [DataMember] public string GainGLID { get; set; }
        [DataMember] public string LossGLID { get; set; }
        [DataMember] public string AdjustGLID { get; set; }
        [DataMember] public int Category { get; set; }
        [DataMember] public DOFinAccountGL AssetAccountObject { get; set; }
    }
}
