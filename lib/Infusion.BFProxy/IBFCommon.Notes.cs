using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;
using Infusion.DataObjects.Reporting;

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

        /// <summary>The record's e-mail links of the kind of document.</summary>
        List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType);

        void SaveQueuedEmail(DOEmail email);

        void SendQueuedEmail(DOEmail email);

        int PurgeSentEmails(DateTime beforeDate);
    }
}
