using System;
using Infusion.DataObjects.Financials;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The rate of the tax group in force on the date.</summary>
        DOFinTaxRate GetTaxRateByTaxGroupID(int taxGroupID, DateTime date);
    }
}
