// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType)
        {
            return GetEmailLinksByEntityID(entityID, type).Where(l => l.EmailLinkType == emailLinkType).ToList();
        }
    }
}
