using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserSession
    {
        [DataMember] public bool HasModuleFinancials { get; set; }
    }
}
