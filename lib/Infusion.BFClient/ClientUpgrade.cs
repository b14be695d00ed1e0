using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientUpgrade : ClientBase<IBFUpgrade>, IBFUpgrade
    {
        public ClientUpgrade(IServiceProvider server) : base(server) { }
    }
}
