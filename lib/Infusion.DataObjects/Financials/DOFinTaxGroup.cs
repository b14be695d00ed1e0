using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A group of taxes charged together (GST New Zealand...).</summary>
    [DataContract]
    public class DOFinTaxGroup
    {
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public string TaxGroup { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
