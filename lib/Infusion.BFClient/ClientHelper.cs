using System;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    /// <summary>The client of each area of the Infusion server.</summary>
    public partial interface IClientHelper
    {
        ClientAudit ClientAudit { get; }
        ClientCustomers ClientCustomers { get; }
        ClientProducts ClientProducts { get; }
        ClientFinancial ClientFinancial { get; }
        ClientFixedAsset ClientFixedAsset { get; }
        ClientLookup ClientLookup { get; }
        ClientCommon ClientCommon { get; }
        ClientSecurity ClientSecurity { get; }
        ClientAdmin ClientAdmin { get; }
        ClientStaff ClientStaff { get; }
        ClientCustomField ClientCustomField { get; }
        ClientUpgrade ClientUpgrade { get; }
        ClientCallBack ClientCallBack { get; }
    }

    /// <summary>What the client keeps for the logged-in user.</summary>
    public interface ISessionObjects
    {
        IClientHelper CurrentClientHelper { get; }
        DOUserSession CurrentUserSession { get; set; }
        DOApplicationSettingContext CurrentApplicationSettingContext { get; set; }
    }

    public partial class ClientHelper : IClientHelper
    {
        /// <summary>Joins a client of each area to the server that provides the contracts.</summary>
        public ClientHelper(IServiceProvider server)
        {
            ClientAudit = new ClientAudit(server);
            ClientCustomers = new ClientCustomers(server);
            ClientProducts = new ClientProducts(server);
            ClientFinancial = new ClientFinancial(server);
            ClientFixedAsset = new ClientFixedAsset(server);
            ClientLookup = new ClientLookup(server);
            ClientCommon = new ClientCommon(server);
            ClientSecurity = new ClientSecurity(server);
            ClientAdmin = new ClientAdmin(server);
            ClientStaff = new ClientStaff(server);
            ClientCustomField = new ClientCustomField(server);
            ClientUpgrade = new ClientUpgrade(server);
            ClientCallBack = new ClientCallBack(server);
        }

        public ClientAudit ClientAudit { get; private set; }
        public ClientCustomers ClientCustomers { get; private set; }
        public ClientProducts ClientProducts { get; private set; }
        public ClientFinancial ClientFinancial { get; private set; }
        public ClientFixedAsset ClientFixedAsset { get; private set; }
        public ClientLookup ClientLookup { get; private set; }
        public ClientCommon ClientCommon { get; private set; }
        public ClientSecurity ClientSecurity { get; private set; }
        public ClientAdmin ClientAdmin { get; private set; }
        public ClientStaff ClientStaff { get; private set; }
        public ClientCustomField ClientCustomField { get; private set; }
        public ClientUpgrade ClientUpgrade { get; private set; }
        public ClientCallBack ClientCallBack { get; private set; }
    }
}
