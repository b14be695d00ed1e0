using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer with its terms, pricing and document layouts.</summary>
    [DataContract]
    public class DOCustomer : DOCustomerBase
    {
        [DataMember] public CustomerPaymentTypes PaymentTermsEnum { get; set; }
        [DataMember] public CustomerFinanceCharges FinanceChargesEnum { get; set; }
        [DataMember] public int DefaultPricingLevel { get; set; }
        [DataMember] public CustomerInvoiceLayoutTypes InvoiceLayoutEnum { get; set; }
        [DataMember] public CustomerQuoteLayoutTypes QuoteLayoutEnum { get; set; }
        [DataMember] public CustomerPackingSlipLayoutTypes PackingSlipLayoutEnum { get; set; }
        [DataMember] public CustomerInvoiceEmailLayoutTypes InvoicesEmailLayoutEnum { get; set; }
        [DataMember] public CustomerQuoteEmailLayoutTypes QuotesEmailLayoutEnum { get; set; }
        [DataMember] public CustomerStatementEmailLayoutTypes StatementsEmailLayoutEnum { get; set; }
    }
}
