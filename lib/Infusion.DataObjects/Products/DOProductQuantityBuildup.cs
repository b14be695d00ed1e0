using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A row of a line's quantity build-up: so many of so many units.</summary>
    [DataContract]
    public class DOProductQuantityBuildup
    {
        [DataMember] public int QuantityBuildupID { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public decimal Units { get; set; }
        [DataMember] public int ProductTransactionLineID { get; set; }
    }
}
