using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A group of products.</summary>
    [DataContract]
    public class DOProductGroup
    {
        [DataMember] public int ProductGroupID { get; set; }
    }
}
