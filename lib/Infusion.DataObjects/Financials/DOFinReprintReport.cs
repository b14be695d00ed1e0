using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A cashbook report that can be printed again.</summary>
    [DataContract]
    public class DOFinReprintReport
    {
        [DataMember] public bool IsReprint { get; set; }
    }
}
