using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A product.</summary>
    [DataContract]
    public class DOProduct : DOBase
    {
        [DataMember] public int ProductID { get; set; }
    }
}
