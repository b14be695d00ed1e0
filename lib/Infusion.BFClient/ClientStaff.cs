using System;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public class ClientStaff : ClientBase<IBFStaff>, IBFStaff
    {
        public ClientStaff(IServiceProvider server) : base(server) { }
    }
}
