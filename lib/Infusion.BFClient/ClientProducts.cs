using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public class ClientProducts : ClientBase<IBFProduct>, IBFProduct
    {
        public ClientProducts(IServiceProvider server) : base(server) { }
    }
}
