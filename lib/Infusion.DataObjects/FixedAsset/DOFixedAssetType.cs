using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A kind of fixed asset; custom fields of fixed assets are set up per type.</summary>
    [DataContract]
    public class DOFixedAssetType : DOFixedAssetGLCode
    {
        [DataMember] public int FixedAssetTypeID { get; set; }
        [DataMember] public int ParentID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool CanClaimDepInYOS { get; set; }
        [DataMember] public List<DOFixedAssetTypeDepreciation> AssetTypeDepreciations { get; set; }
        /// <summary>The tree around the type: filled by the server's full list, not kept.</summary>
        public DOFixedAssetType ParentType { get; set; }
        public List<DOFixedAssetType> Children { get; set; }
        public bool HasChildren { get { return Children != null && Children.Count > 0; } }
        [DataMember] public int Sequence { get; set; }
    }
}
