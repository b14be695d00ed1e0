using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        [DataMember] public bool System_ShowAllTrans { get; set; }
        [DataMember] public DateTime System_TransDateFrom { get; set; }
        [DataMember] public DateTime System_TransDateTo { get; set; }
        [DataMember] public string System_RollbackCapLimit { get; set; }
        [DataMember] public string System_RollbackFrequencyID { get; set; }
        [DataMember] public string System_MasterLockoutDateType { get; set; }
        [DataMember] public string System_MasterLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_MasterLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_MasterLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_MasterLockoutDateEndDate { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateType { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_FixedAssetLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_FixedAssetLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_FixedAssetLockoutDateEndDate { get; set; }
        [DataMember] public string System_FinancialsLockoutDateType { get; set; }
        [DataMember] public string System_FinancialsLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_FinancialsLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_FinancialsLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_FinancialsLockoutDateEndDate { get; set; }
        [DataMember] public string System_ProductsLockoutDateType { get; set; }
        [DataMember] public string System_ProductsLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_ProductsLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_ProductsLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_ProductsLockoutDateEndDate { get; set; }
        [DataMember] public string System_CustomersLockoutDateType { get; set; }
        [DataMember] public string System_CustomersLockoutDateDaysBefore { get; set; }
        [DataMember] public string System_CustomersLockoutDateDaysAfter { get; set; }
        [DataMember] public DateTime System_CustomersLockoutDateStartDate { get; set; }
        [DataMember] public DateTime System_CustomersLockoutDateEndDate { get; set; }
        [DataMember] public string Email_OutgoingMailHost { get; set; }
        [DataMember] public int Email_OutgoingMailPort { get; set; }
        [DataMember] public string Email_OutgoingMailHostUsername { get; set; }
        [DataMember] public string Email_OutgoingMailHostPassword { get; set; }
        [DataMember] public string Email_OutgoingMailFrom { get; set; }
        [DataMember] public bool Email_OutgoingMailUseCreator { get; set; }
        [DataMember] public string Email_OutgoingMailCC { get; set; }
        [DataMember] public string Email_OutgoingMailBCC { get; set; }
        [DataMember] public bool Email_QueueEmails { get; set; }
        [DataMember] public bool Email_AutoSend { get; set; }
        [DataMember] public bool Email_InvoiceAutoSendEnabled { get; set; }
        [DataMember] public bool Email_QuoteAutoSendEnabled { get; set; }
        [DataMember] public bool Email_StatementAutoSendEnabled { get; set; }
        [DataMember] public bool Email_PackingSlipAutoSendEnabled { get; set; }
        [DataMember] public bool Email_PuchaseOrderAutoSendEnabled { get; set; }
        [DataMember] public bool Email_RemittanceAdviceAutoSendEnabled { get; set; }
        [DataMember] public bool Email_LettersAutoSendEnabled { get; set; }
    }
}
