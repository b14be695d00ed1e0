/*
 * Data contract for a stocktake: the location counted, given both by number and as an object, the
 * stocktake's own number, a multi-user flag, and the date it was closed off.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A stocktake of one product location.</summary>
    [DataContract]
    public class DOProductStocktake
    {
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public DOProductLocation ProductLocationObject { get; set; }
        [DataMember] public int ProductStocktakeID { get; set; }
        [DataMember] public bool IsMultiUser { get; set; }
        [DataMember] public DateTime ClosedOffDate { get; set; }
    }
}
