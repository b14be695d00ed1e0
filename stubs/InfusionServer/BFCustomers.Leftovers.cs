// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Linq;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public DOCustomer GetCustomerByCustomerCode(string customerCode)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => string.Equals(c.CustomerCode, customerCode, StringComparison.OrdinalIgnoreCase)));
        }

        public DOCustomer GetCustomerByCustomerIDLite(int customerID)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => c.CustomerID == customerID));
        }
    }
}
