/*
 * Tax amount for an amount, date and TaxModeType, forwarded unchanged to the inherited Channel
 * with its decimal returned as is.
 */
using System;
using Infusion.CommonUtilities;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public decimal CalculateTaxAmount(int taxGroupID, int entityID, decimal amount, DateTime date, TaxModeType taxMode)
        {
            return Channel.CalculateTaxAmount(taxGroupID, entityID, amount, date, taxMode);
        }
    }
}
