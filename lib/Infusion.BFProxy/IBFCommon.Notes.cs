using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>A new note on the record, by the logged-in user, not yet saved.</summary>
        DONoteValue CreateNoteValue(int entityID, InfusionEntity entity);

        /// <summary>Writes the stored resource, with its data, to a temporary file on the server and returns its name.</summary>
        string GetResourceAsTempFileName(DOResource resource);

        /// <summary>How e-mails of the kind of document are sent; null when it was never set.</summary>
        DOEmailMessage GetEmailMessage(EmailLinkTypes emailLinkType);

        void SaveEmailMessage(DOEmailMessage message);

        List<DOTemplateField> GetTemplateFieldsByTemplateType(TemplateTypes templateType);

        /// <summary>The e-mail links of the record, each with its contact.</summary>
        List<DOEmailLink> GetEmailLinksByEntityID(int entityID, AssociatedContactType type);

        List<DOAssociatedContact> GetAssociatedContactsByTypeAndEntityID(AssociatedContactType type, int entityID, bool includeDeleted);

        DOAssociatedContact CreateAssociatedContact(AssociatedContactType type);

        void SaveAssociatedContact(DOAssociatedContact contact, bool saveContactDetail);
    }
}
