/*
 * Customer lookups across account, sort-key and group ranges, and a customer's balances as at a
 * date, each passed unchanged to the Channel of the inherited ClientBase with its result returned
 * as is.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Customers;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public List<DOCustomer> GetCustomersByRanges(bool byAccount, bool bySortKey, int accountFrom, int accountTo, string sortKeyFrom, string sortKeyTo, int groupFrom, int groupTo, int customerType)
        {
            return Channel.GetCustomersByRanges(byAccount, bySortKey, accountFrom, accountTo, sortKeyFrom, sortKeyTo, groupFrom, groupTo, customerType);
        }

        public DOCustomerBalances GetCustomerBalances(int customerID, DateTime balancesDate)
        {
            return Channel.GetCustomerBalances(customerID, balancesDate);
        }
    }
}
