using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Common
{
    /// <summary>The rate of a currency on a date: how many of its units buy one unit of the base currency.</summary>
    [DataContract]
    public class DOCurrencyRate : DOBase
    {
        [DataMember] public int CurrencyRateID { get; set; }
        [DataMember] public int CurrencyID { get; set; }
        [DataMember] public DOCurrency Currency { get; set; }
        [DataMember] public DateTime RateDate { get; set; }
        [DataMember] public double UnitPerBase { get; set; }
        [DataMember] public bool IsManual { get; set; }
        [DataMember] public bool IsConfirmed { get; set; }
    }
}
