using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>The record's e-mail links of the kind of document.</summary>
        List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType);
    }
}
