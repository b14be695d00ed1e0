using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public class ClientFinancial : ClientBase<IBFFinancial>, IBFFinancial
    {
        public ClientFinancial(IServiceProvider server) : base(server) { }
    }
}
