/*
 * Binds ClientFixedAsset to the IBFFixedAsset contract and passes the server to ClientBase.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientFixedAsset : ClientBase<IBFFixedAsset>, IBFFixedAsset
    {
        public ClientFixedAsset(IServiceProvider server) : base(server) { }
    }
}
