// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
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
            List<DOCustomerQuote> expired = PendingQuotes.Where(q => q.ExpiryDate.Date <= expiryDate.Date).ToList();
            expired.ForEach(DeleteCustomerQuote);
            return expired.Count;
        }
    }
}
