namespace Infusion.CommonUtilities
{
    /// <summary>How a customer pays: the member of DOCustomer.PaymentTermsEnum.</summary>
    public enum CustomerPaymentTypes
    {
        Prepaid
    }

    /// <summary>Whether finance charges are made on a customer's overdue balance.</summary>
    public enum CustomerFinanceCharges
    {
        Yes
    }

    // The report layouts a customer's documents print or e-mail with: members of the internal lookup of each.
    public enum CustomerInvoiceLayoutTypes { }

    public enum CustomerQuoteLayoutTypes { }

    public enum CustomerPackingSlipLayoutTypes { }

    public enum CustomerInvoiceEmailLayoutTypes { }

    public enum CustomerQuoteEmailLayoutTypes { }

    public enum CustomerStatementEmailLayoutTypes { }

    /// <summary>The kind of customer account.</summary>
    public enum CustomerAccountType { }

    /// <summary>The kind of record a periodic charge is made to.</summary>
    public enum PeriodicChargeEntityType
    {
        Customer
    }

    /// <summary>The unit of a periodic charge's frequency.</summary>
    public enum PeriodicChargeFrequencyType
    {
        Days,
        Months
    }

    /// <summary>How a contract rate's percentage applies.</summary>
    public enum CustomerContractRatePercentType
    {
        Percent
    }
}
