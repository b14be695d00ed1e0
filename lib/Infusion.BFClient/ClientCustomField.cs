/*
 * Binds ClientCustomField to IBFCustomField through ClientBase, and construction throws if the
 * server lacks that service.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientCustomField : ClientBase<IBFCustomField>, IBFCustomField
    {
        public ClientCustomField(IServiceProvider server) : base(server) { }
    }
}
