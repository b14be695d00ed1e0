/*
 * Binds the partial ClientCustomers to the IBFCustomers contract and hands the server to
 * ClientBase; the other parts add the forwarding methods.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientCustomers : ClientBase<IBFCustomers>, IBFCustomers
    {
        public ClientCustomers(IServiceProvider server) : base(server) { }

        public int DeleteExpiredCustomerQuotes(DateTime expiryDate)
        {
            return Channel.DeleteExpiredCustomerQuotes(expiryDate);
        }
    }
}
