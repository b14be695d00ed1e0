using System;
using Infusion.BFClient;
using Infusion.DataObjects.Transient;

namespace Infusion.BusinessUtilities.SessionManager
{
    /// <summary>The client's session: its connection to the server and, once logged in, the user's session.</summary>
    public class SessionObjects : ISessionObjects
    {
        public SessionObjects(IClientHelper clientHelper)
        {
            CurrentClientHelper = clientHelper;
        }

        public IClientHelper CurrentClientHelper { get; private set; }
        public DOUserSession CurrentUserSession { get; set; }
        public DOApplicationSettingContext CurrentApplicationSettingContext { get; set; }
        public Guid AuthToken { get; set; }

        /// <summary>The server definition logged in through: the client helper keeps it.</summary>
        public int ServiceKey
        {
            get { return CurrentClientHelper.ServiceKey; }
            set { CurrentClientHelper.ServiceKey = value; }
        }
    }
}
