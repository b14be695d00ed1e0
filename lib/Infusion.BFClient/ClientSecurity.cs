using System;
using Infusion.BFProxy;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientSecurity : ClientBase<IBFSecurity>, IBFSecurity
    {
        public ClientSecurity(IServiceProvider server) : base(server) { }

        public DOApplicationSettingContext GetApplicationSettingsContext()
        {
            return Channel.GetApplicationSettingsContext();
        }
    }
}
