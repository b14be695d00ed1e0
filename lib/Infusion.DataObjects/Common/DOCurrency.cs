/*
 * Carries a currency as a data contract; only members marked DataMember are serialized, so a new
 * property needs that attribute to reach the other side.
 */
using System.Runtime.Serialization;
using Infusion.DataObjects.Financials;

namespace Infusion.DataObjects.Common
{
    /// <summary>A currency; an active one can be used beside the base currency.</summary>
    [DataContract]
    public class DOCurrency : DOBase
    {
        [DataMember] public int CurrencyID { get; set; }
        [DataMember] public string ShortCode { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public bool IsMajor { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public int RealisedGainLossAccountID { get; set; }
        /// <summary>
        /// Sent beside RealisedGainLossAccountID, and nothing here keeps the ID and this object in
        /// step.
        /// </summary>
        [DataMember] public DOFinAccountGL RealisedGainLossAccount { get; set; }
        [DataMember] public DOCurrencyRate CurrencyRate { get; set; }
    }
}
