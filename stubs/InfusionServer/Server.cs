// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    /// <summary>
    /// The server: one store, the session of the user logged in through it, and its implementation of each
    /// contract of Infusion.BFProxy, which the client asks for through GetService.
    /// </summary>
    public class Server : IServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public Server()
        {
            Store = new InfusionStore();
            foreach (object service in new object[]
            {
                new BFAudit(this), new BFCommon(this), new BFAdmin(this), new BFCustomers(this), new BFSecurity(this),
                new BFProduct(this), new BFFinancial(this), new BFFixedAsset(this), new BFLookup(this), new BFStaff(this),
                new BFCustomField(this), new BFUpgrade(this), new BFCallBack(this)
            })
            {
                foreach (Type contract in service.GetType().GetInterfaces())
                    _services[contract] = service;
            }
        }

        public InfusionStore Store { get; private set; }

        /// <summary>The session of the user logged in through this server, if any.</summary>
        public DOUserSession CurrentSession { get; set; }

        public int CurrentUserID
        {
            get { return CurrentSession == null || CurrentSession.User == null ? 0 : CurrentSession.User.UserID; }
        }

        public object GetService(Type serviceType)
        {
            object service;
            return _services.TryGetValue(serviceType, out service) ? service : null;
        }
    }
}
