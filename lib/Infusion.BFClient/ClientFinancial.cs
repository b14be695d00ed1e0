/*
 * Binds ClientFinancial to the IBFFinancial contract and passes the server to ClientBase.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientFinancial : ClientBase<IBFFinancial>, IBFFinancial
    {
        public ClientFinancial(IServiceProvider server) : base(server) { }
    }
}
