// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        /// <summary>A bound of 0, or an empty sort key, leaves its range open.</summary>
        public List<DOCustomer> GetCustomersByRanges(bool byAccount, bool bySortKey, int accountFrom, int accountTo, string sortKeyFrom, string sortKeyTo, int groupFrom, int groupTo, int customerType)
        {
            return Records.CopyAll(_server.Store.Table<DOCustomer>()
                .Where(c => !byAccount || ((accountFrom == 0 || c.CustomerID >= accountFrom) && (accountTo == 0 || c.CustomerID <= accountTo)))
                .Where(c => !bySortKey || ((string.IsNullOrEmpty(sortKeyFrom) || string.Compare(c.CustomerCode, sortKeyFrom, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (string.IsNullOrEmpty(sortKeyTo) || string.Compare(c.CustomerCode, sortKeyTo, StringComparison.OrdinalIgnoreCase) <= 0)))
                .Where(c => (groupFrom == 0 || c.CustomerGroupID >= groupFrom) && (groupTo == 0 || c.CustomerGroupID <= groupTo))
                .Where(c => customerType == 0 || c.CustomerTypeID == customerType)
                .OrderBy(c => c.CustomerID));
        }

        /// <summary>
        /// The balances last kept for the customer on or before the date, aged to the date's month: each amount moves on by the
        /// months since the month it was kept for (what is three months old or more stays in the last period).
        /// </summary>
        public DOCustomerBalances GetCustomerBalances(int customerID, DateTime balancesDate)
        {
            DOCustomerBalances balances = Records.Copy(_server.Store.Table<DOCustomerBalances>()
                .Where(b => b.CustomerID == customerID && b.BalanceDate.Date <= balancesDate.Date)
                .OrderBy(b => b.BalanceDate)
                .LastOrDefault());
            if (balances == null)
                return new DOCustomerBalances { CustomerID = customerID, BalanceDate = balancesDate };
            int months = (balancesDate.Year - balances.BalanceDate.Year) * 12 + balancesDate.Month - balances.BalanceDate.Month;
            decimal[] kept = { balances.BalanceCurrent, balances.BalancePeriod1, balances.BalancePeriod2, balances.BalancePeriod3 };
            var aged = new decimal[4];
            for (int period = 0; period < kept.Length; period++)
                aged[Math.Min(period + months, 3)] += kept[period];
            balances.BalanceCurrent = aged[0];
            balances.BalancePeriod1 = aged[1];
            balances.BalancePeriod2 = aged[2];
            balances.BalancePeriod3 = aged[3];
            return balances;
        }
    }
}
