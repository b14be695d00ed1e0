// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using Infusion.BFProxy;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers : IBFCustomers
    {
        private readonly Server _server;

        public BFCustomers(Server server)
        {
            _server = server;
        }

        public int DeleteExpiredCustomerQuotes(DateTime expiryDate)
        {
            return _server.Store.Table<DOCustomerQuote>().RemoveAll(q => q.ExpiryDate.Date <= expiryDate.Date);
        }
    }
}
