using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserPreferenceContext
    {
        [DataMember] public bool System_PrintReportsShowPrintDialog { get; set; }
    }
}
