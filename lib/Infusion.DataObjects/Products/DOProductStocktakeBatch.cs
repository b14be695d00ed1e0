using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A batch of a stocktake: the products one count covers.</summary>
    [DataContract]
    public class DOProductStocktakeBatch
    {
        [DataMember] public int ProductStocktakeBatchID { get; set; }
        [DataMember] public int ProductStocktakeID { get; set; }
        [DataMember] public string Description { get; set; }
    }
}
