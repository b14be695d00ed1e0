using System.Runtime.Serialization;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A fixed asset.</summary>
    [DataContract]
    public class DOFixedAsset
    {
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
    }
}
