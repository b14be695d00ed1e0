using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType)
        {
            return Channel.GetEmailLinksByEntityIDAndEmailLinkType(entityID, type, emailLinkType);
        }
    }
}
