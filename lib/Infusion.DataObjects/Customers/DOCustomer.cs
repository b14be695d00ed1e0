/*
 * Carries a full customer record as a data contract, adding terms, layouts, finance charges,
 * balances, notes, attachments and custom fields to the members of DOCustomerBase, which are
 * serialized with it. DataContractSerializer writes only DataMember members, so DeepClone in
 * GlobalFunctions copies exactly what the contract carries and nothing else.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    [DataContract]
    public class DOCustomer : DOCustomerBase
    {
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public int LabelQuantityToAdd { get; set; }
        /// <summary>
        /// The enum members travel by member name under DataContractSerializer, so renaming an enum
        /// member changes what the other side must read, and a value outside the enum cannot be
        /// written.
        /// </summary>
        [DataMember] public CustomerPaymentTypes PaymentTermsEnum { get; set; }
        [DataMember] public CustomerFinanceCharges FinanceChargesEnum { get; set; }
        [DataMember] public int DefaultPricingLevel { get; set; }
        [DataMember] public CustomerInvoiceLayoutTypes InvoiceLayoutEnum { get; set; }
        [DataMember] public CustomerQuoteLayoutTypes QuoteLayoutEnum { get; set; }
        [DataMember] public CustomerPackingSlipLayoutTypes PackingSlipLayoutEnum { get; set; }
        [DataMember] public CustomerInvoiceEmailLayoutTypes InvoicesEmailLayoutEnum { get; set; }
        [DataMember] public CustomerQuoteEmailLayoutTypes QuotesEmailLayoutEnum { get; set; }
        [DataMember] public CustomerStatementEmailLayoutTypes StatementsEmailLayoutEnum { get; set; }
        /// <summary>
        /// Group, type, marketing type and region travel as bare IDs; no object for them is carried
        /// here.
        /// </summary>
        [DataMember] public int CustomerGroupID { get; set; }
        [DataMember] public int CustomerTypeID { get; set; }
        [DataMember] public decimal FinanceChargeRate { get; set; }
        [DataMember] public bool HasFinanceCharge { get; set; }
        [DataMember] public decimal FinanceChargeDue { get; set; }
        [DataMember] public decimal OutstandingBalance { get; set; }
        [DataMember] public decimal OverdueBalance { get; set; }
        [DataMember] public decimal CurrentBalance { get; set; }
        [DataMember] public string InternalNotes { get; set; }
        [DataMember] public bool IsStopCredit { get; set; }
        [DataMember] public string LegalName { get; set; }
        [DataMember] public string TradingName { get; set; }
        [DataMember] public string PromptNotes { get; set; }
        [DataMember] public int MarketingTypeID { get; set; }
        [DataMember] public int CustomerRegionID { get; set; }
        /// <summary>
        /// The lists have no initializer, so they stay null until set or sent; check before
        /// enumerating them.
        /// </summary>
        [DataMember] public List<DOResource> Thumbnails { get; set; }
        [DataMember] public List<DOResource> Documents { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public int InvoiceLayoutCount { get; set; }
        [DataMember] public int QuoteLayoutCount { get; set; }
        [DataMember] public int PackingSlipLayoutCount { get; set; }
        [DataMember] public int DefaultLocationID { get; set; }
        [DataMember] public bool AllowBackorders { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
    }
}
