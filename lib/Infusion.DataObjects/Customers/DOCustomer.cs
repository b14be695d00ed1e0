using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    [DataContract]
    public class DOCustomer
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public DOContactDetail ContactDetail { get; set; }
        [DataMember] public string CustomerIDNatural { get; set; }
        [DataMember] public string CustomerCode { get; set; }
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
        [DataMember] public string SortKey { get; set; }
        [DataMember] public int CustomerGroupID { get; set; }
        [DataMember] public int CustomerTypeID { get; set; }
        [DataMember] public CustomerFinanceCharges FinanceChargesEnum { get; set; }
        [DataMember] public decimal FinanceChargeRate { get; set; }
        [DataMember] public bool HasFinanceCharge { get; set; }
        [DataMember] public decimal FinanceChargeDue { get; set; }
        [DataMember] public decimal OutstandingBalance { get; set; }
        [DataMember] public decimal OverdueBalance { get; set; }
    }
}
