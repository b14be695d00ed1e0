using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A place where assets are kept; locations nest under a parent location.</summary>
    [DataContract]
    public class DOFixedAssetLocation : DOFixedAssetGLCode
    {
        [DataMember] public int FixedAssetLocationID { get; set; }
        [DataMember] public int ParentID { get; set; }
        [DataMember] public string Description { get; set; }

        /// <summary>The locations under this one: filled by the server's full list, not kept.</summary>
        public List<DOFixedAssetLocation> Children { get; set; }
        [DataMember] public int Sequence { get; set; }
    }
}
