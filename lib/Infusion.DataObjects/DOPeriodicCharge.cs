/*
 * Serializable schedule of a recurring charge: the record charged, its ledger account and tax
 * group, how often it recurs, when it is next due, its amount and the payments left.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A charge made to a record (a customer) every so many days or months.</summary>
    [DataContract]
    public class DOPeriodicCharge
    {
        [DataMember] public int PeriodicChargeID { get; set; }
        [DataMember] public PeriodicChargeEntityType EntityType { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int GLAccountID { get; set; }
        [DataMember] public int TaxGroupID { get; set; }
        [DataMember] public PeriodicChargeFrequencyType FrequencyType { get; set; }
        /// <summary>
        /// Frequency is a count in the unit that FrequencyType names; for example, 3 with months
        /// means every three months.
        /// </summary>
        [DataMember] public int Frequency { get; set; }
        [DataMember] public DateTime NextDueDate { get; set; }
        [DataMember] public decimal TotalAmount { get; set; }
        [DataMember] public int PaymentsRemaining { get; set; }
    }
}
