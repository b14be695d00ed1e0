using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public class ClientFixedAsset : ClientBase<IBFFixedAsset>, IBFFixedAsset
    {
        public ClientFixedAsset(IServiceProvider server) : base(server) { }
    }
}
