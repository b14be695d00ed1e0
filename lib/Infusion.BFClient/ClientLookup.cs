using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientLookup : ClientBase<IBFLookup>, IBFLookup
    {
        public ClientLookup(IServiceProvider server) : base(server) { }
    }
}
