// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Financials;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        /// <summary>A customer posting journals its amounts with the cashbook's journal writer.</summary>
        internal void AddCustomerJournal(int accountID, DateTime date, double amount)
        {
            AddJournal(accountID, date, amount);
        }
    }
}
