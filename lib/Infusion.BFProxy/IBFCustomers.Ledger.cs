using System;
using System.Collections.Generic;
using Infusion.DataObjects.Customers;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>
        /// The customers in the ranges: of customer ID when byAccount, of sort key when bySortKey, of group ID (a bound of
        /// 0 is open) and of the customer type (0: any).
        /// </summary>
        List<DOCustomer> GetCustomersByRanges(bool byAccount, bool bySortKey, int accountFrom, int accountTo, string sortKeyFrom, string sortKeyTo, int groupFrom, int groupTo, int customerType);

        /// <summary>The customer's aged balances as at the date (all nil when none were kept by then).</summary>
        DOCustomerBalances GetCustomerBalances(int customerID, DateTime balancesDate);
    }
}
