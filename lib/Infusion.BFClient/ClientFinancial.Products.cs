/*
 * Tax rate for a tax group as at a date, forwarded unchanged to the inherited Channel.
 */
using System;
using Infusion.DataObjects.Financials;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public DOFinTaxRate GetTaxRateByTaxGroupID(int taxGroupID, DateTime date)
        {
            return Channel.GetTaxRateByTaxGroupID(taxGroupID, date);
        }
    }
}
