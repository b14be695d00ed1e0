using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A line of a stock transaction or of a sale (a product, a note, a subtotal, a trade-in...).</summary>
    [DataContract]
    public class DOProductTransactionLine
    {
    }
}
