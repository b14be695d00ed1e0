/*
 * Makes ClientStaff a ClientBase<IBFStaff> built from a service provider.
 */
using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientStaff : ClientBase<IBFStaff>, IBFStaff
    {
        public ClientStaff(IServiceProvider server) : base(server) { }
    }
}
