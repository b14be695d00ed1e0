/*
 * Binds ClientCallBack to IBFCallBack through ClientBase, which throws InvalidOperationException
 * if the server lacks that service.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientCallBack : ClientBase<IBFCallBack>, IBFCallBack
    {
        public ClientCallBack(IServiceProvider server) : base(server) { }
    }
}
