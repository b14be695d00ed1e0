using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A stocktake of one product location.</summary>
    [DataContract]
    public class DOProductStocktake
    {
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public DOProductLocation ProductLocationObject { get; set; }
    }
}
