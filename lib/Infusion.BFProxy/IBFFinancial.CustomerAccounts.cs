using System;
using Infusion.CommonUtilities;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>The tax of the group's rates in the amount, taken as the tax mode says (entityID: the record it is for, 0 for none).</summary>
        decimal CalculateTaxAmount(int taxGroupID, int entityID, decimal amount, DateTime date, TaxModeType taxMode);
    }
}
