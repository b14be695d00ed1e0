using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>The ranges of products that a stocktake batch counts.</summary>
    [DataContract]
    public class DOProductStocktakeBatchPrefs
    {
        [DataMember] public int ProductStocktakeBatchID { get; set; }
        [DataMember] public string ProdCodeTo { get; set; }
        [DataMember] public string ProdGroupTo { get; set; }
        [DataMember] public string ProdSubGroupTo { get; set; }
    }
}
