using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>How many labels are scheduled for an entity, and whether its labels are held back.</summary>
    [DataContract]
    public class DOLabelQuantity
    {
        [DataMember] public int Quantity { get; set; }
        [DataMember] public bool OnHold { get; set; }
    }
}
