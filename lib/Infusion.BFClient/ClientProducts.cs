/*
 * Makes ClientProducts a ClientBase<IBFProduct> that is built from a service provider.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientProducts : ClientBase<IBFProduct>, IBFProduct
    {
        public ClientProducts(IServiceProvider server) : base(server) { }
    }
}
