/*
 * A tax group as a data contract built on DOBase. TaxRates holds its member rates as
 * DOFinTaxGroupRate links.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A named group of tax rates.</summary>
    [DataContract]
    public class DOFinTaxGroup : DOBase
    {
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public string TaxGroup { get; set; }
        [DataMember] public bool IsSystem { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        /// <summary>
        /// Each link repeats TaxGroupID next to TaxRateID, so a link still names its group when it
        /// is separated from this object.
        /// </summary>
        [DataMember] public List<DOFinTaxGroupRate> TaxRates { get; set; }
        [DataMember] public bool IsActive { get; set; }
    }
}
