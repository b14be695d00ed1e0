/*
 * Two whole-database actions go to Channel with their arguments unchanged: restoring factory
 * defaults from a named file, and closing a financial year up to a date.
 */
using System;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public void RestoreDatabaseFactoryDefaults(string databaseFileName)
        {
            Channel.RestoreDatabaseFactoryDefaults(databaseFileName);
        }

        /// <summary>
        /// The bool result comes straight from Channel, and no check on it happens here.
        /// </summary>
        public bool CloseFinancialYear(bool closeOff, bool reclosePriorYear, DateTime toDate)
        {
            return Channel.CloseFinancialYear(closeOff, reclosePriorYear, toDate);
        }
    }
}
