using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>The rate (a percentage) of a tax group from a date on.</summary>
    [DataContract]
    public class DOFinTaxRate
    {
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public DateTime EffectiveDate { get; set; }
        [DataMember] public double Rate { get; set; }
    }
}
