using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        [DataMember] public bool HasModuleFixedAssets { get; set; }
    }
}
