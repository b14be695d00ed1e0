using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.DataObjects.Products;

namespace Infusion.DataObjects
{
    /// <summary>What every sale or purchase document (a quote, an invoice) carries beside its lines.</summary>
    [DataContract]
    public class DOSalePurchDocBase
    {
        [DataMember] public decimal Freight { get; set; }
        [DataMember] public decimal Rounding { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public DOProductTransaction ProductTransactionObject { get; set; }
    }
}
