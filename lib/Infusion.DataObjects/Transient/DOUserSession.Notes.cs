using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        /// <summary>The company has the fixed assets module.</summary>
        [DataMember] public bool HasModuleFixedAssets { get; set; }

        /// <summary>The company has the products module.</summary>
        [DataMember] public bool HasModuleProducts { get; set; }
    }
}
