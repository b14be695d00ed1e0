/*
 * Note, email, template and associated-contact calls forwarded to Channel. Each method passes its
 * arguments unchanged and returns the channel's object or list. The get and create methods return
 * the same data-object types that the matching save methods take: DOEmailMessage for the message
 * pair, DOAssociatedContact for contacts, and DOEmail for queued mail.
 */
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using System;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        /// <summary>
        /// The entity ID and the InfusionEntity kind together identify what the note value is for.
        /// </summary>
        public DONoteValue CreateNoteValue(int entityID, InfusionEntity entity)
        {
            return Channel.CreateNoteValue(entityID, entity);
        }

        /// <summary>
        /// Returns a file name string, not the resource content. The DOResource is sent whole.
        /// </summary>
        public string GetResourceAsTempFileName(DOResource resource)
        {
            return Channel.GetResourceAsTempFileName(resource);
        }

        /// <summary>
        /// An EmailLinkTypes value selects the message, and SaveEmailMessage takes the same
        /// DOEmailMessage type back.
        /// </summary>
        public DOEmailMessage GetEmailMessage(EmailLinkTypes emailLinkType)
        {
            return Channel.GetEmailMessage(emailLinkType);
        }

        public void SaveEmailMessage(DOEmailMessage message)
        {
            Channel.SaveEmailMessage(message);
        }

        public List<DOTemplateField> GetTemplateFieldsByTemplateType(TemplateTypes templateType)
        {
            return Channel.GetTemplateFieldsByTemplateType(templateType);
        }

        public List<DOEmailLink> GetEmailLinksByEntityID(int entityID, AssociatedContactType type)
        {
            return Channel.GetEmailLinksByEntityID(entityID, type);
        }

        /// <summary>
        /// includeDeleted is forwarded as given. Any filtering on it happens behind Channel.
        /// </summary>
        public List<DOAssociatedContact> GetAssociatedContactsByTypeAndEntityID(AssociatedContactType type, int entityID, bool includeDeleted)
        {
            return Channel.GetAssociatedContactsByTypeAndEntityID(type, entityID, includeDeleted);
        }

        public DOAssociatedContact CreateAssociatedContact(AssociatedContactType type)
        {
            return Channel.CreateAssociatedContact(type);
        }

        /// <summary>
        /// saveContactDetail is forwarded as given, and this wrapper saves nothing itself.
        /// </summary>
        public void SaveAssociatedContact(DOAssociatedContact contact, bool saveContactDetail)
        {
            Channel.SaveAssociatedContact(contact, saveContactDetail);
        }

        /// <summary>
        /// Takes the same entityID and AssociatedContactType as GetEmailLinksByEntityID, plus an
        /// EmailLinkTypes value.
        /// </summary>
        public List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType)
        {
            return Channel.GetEmailLinksByEntityIDAndEmailLinkType(entityID, type, emailLinkType);
        }

        public void SaveQueuedEmail(DOEmail email) { Channel.SaveQueuedEmail(email); }

        /// <summary>
        /// Takes the same DOEmail type as SaveQueuedEmail.
        /// </summary>
        public void SendQueuedEmail(DOEmail email) { Channel.SendQueuedEmail(email); }

        /// <summary>
        /// beforeDate is passed without conversion, and the int count is the channel's result.
        /// </summary>
        public int PurgeSentEmails(DateTime beforeDate) { return Channel.PurgeSentEmails(beforeDate); }
    }
}
