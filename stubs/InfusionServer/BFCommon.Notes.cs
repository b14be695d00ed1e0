// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.ImportExport;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public DONoteValue CreateNoteValue(int entityID, InfusionEntity entity)
        {
            return new DONoteValue
            {
                EntityID = entityID,
                Entity = entity,
                CreatedBy = _server.CurrentUserID,
                CreatedByName = _server.CurrentSession == null ? null : _server.CurrentSession.User.Username,
                CreatedDate = DateTime.Now
            };
        }

        public string GetResourceAsTempFileName(DOResource resource)
        {
            DOResource stored = _server.Store.Table<DOResource>().FirstOrDefault(r => r.ResourceID == resource.ResourceID);
            if (stored == null)
                throw new FileNotFoundException("The server has no resource " + resource.ResourceID + ".");
            string fileName = Path.GetTempFileName();
            using (var file = File.Create(fileName))
                new DataContractSerializer(typeof(DOResource)).WriteObject(file, stored);
            return fileName;
        }

        public DOEmailMessage GetEmailMessage(EmailLinkTypes emailLinkType)
        {
            return Records.Copy(_server.Store.Table<DOEmailMessage>().FirstOrDefault(m => m.DocumentType == (int)emailLinkType));
        }

        public void SaveEmailMessage(DOEmailMessage message)
        {
            var messages = _server.Store.Table<DOEmailMessage>();
            messages.RemoveAll(m => m.DocumentType == message.DocumentType);
            messages.Add(Records.Copy(message));
        }

        public List<DOTemplateField> GetTemplateFieldsByTemplateType(TemplateTypes templateType)
        {
            return Records.CopyAll(_server.Store.Table<DOTemplateField>().Where(f => f.TemplateType == (int)templateType));
        }

        public List<DOEmailLink> GetEmailLinksByEntityID(int entityID, AssociatedContactType type)
        {
            var contacts = _server.Store.Table<DOAssociatedContact>().Where(c => c.AssociatedContactType == type).ToList();
            return (from lookup in _server.Store.Table<DOLookupExternal>()
                    where lookup.Collection == LookupExternal.CustomerEmailLinks && lookup.Description == entityID.ToString()
                    let contact = contacts.FirstOrDefault(c => c.AssociatedContactID.ToString() == lookup.CustomField1)
                    where contact != null
                    select new DOEmailLink { LookupExternal = Records.Copy(lookup), AssociatedContact = Records.Copy(contact) }).ToList();
        }

        public List<DOAssociatedContact> GetAssociatedContactsByTypeAndEntityID(AssociatedContactType type, int entityID, bool includeDeleted)
        {
            return Records.CopyAll(_server.Store.Table<DOAssociatedContact>().Where(c => c.AssociatedContactType == type && c.EntityID == entityID && (includeDeleted || !c.IsDeleted)));
        }

        public DOAssociatedContact CreateAssociatedContact(AssociatedContactType type)
        {
            return new DOAssociatedContact { AssociatedContactType = type, ContactDetailObject = new DOContactDetail() };
        }

        public void SaveAssociatedContact(DOAssociatedContact contact, bool saveContactDetail)
        {
            Records.Save(_server.Store.Table<DOAssociatedContact>(), contact, c => c.AssociatedContactID, (c, id) => c.AssociatedContactID = id);
        }

        public List<DOEmailLink> GetEmailLinksByEntityIDAndEmailLinkType(int entityID, AssociatedContactType type, EmailLinkTypes emailLinkType)
        {
            return GetEmailLinksByEntityID(entityID, type).Where(l => l.EmailLinkType == emailLinkType).ToList();
        }

        public void SaveQueuedEmail(DOEmail email)
        {
            _server.Store.Table<DOEmail>().Save(email, e => e.EmailID, (e, id) => e.EmailID = id);
        }

        public int PurgeSentEmails(DateTime beforeDate)
        {
            return _server.Store.Table<DOEmail>().RemoveAll(e => e.SentDate.HasValue && e.SentDate.Value < beforeDate);
        }
    }
}
