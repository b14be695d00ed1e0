/*
 * Data contract for a bin: its own number, the number of the location it lies in, and its
 * description.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A bin within a product location.</summary>
    [DataContract]
    public class DOProductLocationBin
    {
        [DataMember] public int ProductLocationBinID { get; set; }
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
