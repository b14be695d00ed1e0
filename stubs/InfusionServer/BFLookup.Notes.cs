// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;

namespace InfusionServer
{
    /// <summary>An SMS message template: a lookup kept under its template type.</summary>
    public class SmsTemplate
    {
        public TemplateTypes TemplateType { get; set; }
        public DOLookupExternal Template { get; set; }
    }

    public partial class BFLookup
    {
        /// <summary>The EntityID of a standard note: it belongs to no record.</summary>
        private const int StandardNoteEntityID = -1;

        public List<DONoteValue> GetStandardNotes(InfusionEntity entity)
        {
            return Records.CopyAll(_server.Store.Table<DONoteValue>().Where(n => n.EntityID == StandardNoteEntityID && n.Entity == entity));
        }

        public DONoteValue GetStandardNote(int noteValueID)
        {
            return Records.Copy(_server.Store.Table<DONoteValue>().FirstOrDefault(n => n.NoteValueID == noteValueID));
        }

        public DONoteValue CreateStandardNote(InfusionEntity entity)
        {
            return new DONoteValue
            {
                EntityID = StandardNoteEntityID,
                Entity = entity,
                CreatedBy = _server.CurrentUserID,
                CreatedByName = _server.CurrentSession == null ? null : _server.CurrentSession.User.Username,
                CreatedDate = DateTime.Now
            };
        }

        public void SaveStandardNote(DONoteValue note)
        {
            Records.Save(_server.Store.Table<DONoteValue>(), note, n => n.NoteValueID, (n, id) => n.NoteValueID = id);
        }

        public void DeleteStandardNote(DONoteValue note)
        {
            _server.Store.Table<DONoteValue>().RemoveAll(n => n.NoteValueID == note.NoteValueID);
        }

        public List<DOLookupInternal> GetLookupInternals(LookupInternal collection)
        {
            return Records.CopyAll(_server.Store.Table<DOLookupInternal>().Where(l => l.Collection == collection));
        }

        /// <summary>A new lookup has its code and description empty rather than missing, as the database keeps them.</summary>
        public DOLookupExternal CreateLookupExternal(LookupExternal collection)
        {
            return new DOLookupExternal { Collection = collection, Code = string.Empty, Description = string.Empty, IsActive = true };
        }

        public DOLookupExternal CreateLookupExternal(TemplateTypes templateType)
        {
            return new DOLookupExternal { Code = string.Empty, Description = string.Empty, IsActive = true };
        }

        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection)
        {
            lookup.Collection = collection;
            return SaveLookupExternal(lookup);
        }

        /// <summary>Keeps the template under its type, apart from the lookup collections (a new one gets the next ID).</summary>
        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, TemplateTypes templateType)
        {
            var templates = _server.Store.Table<SmsTemplate>();
            if (lookup.LookupID == 0)
                lookup.LookupID = templates.Select(t => t.Template.LookupID).DefaultIfEmpty().Max() + 1;
            templates.RemoveAll(t => t.Template.LookupID == lookup.LookupID);
            templates.Add(new SmsTemplate { TemplateType = templateType, Template = Records.Copy(lookup) });
            return Records.Copy(lookup);
        }

        private DOLookupExternal SaveLookupExternal(DOLookupExternal lookup)
        {
            Records.Save(_server.Store.Table<DOLookupExternal>(), lookup, l => l.LookupID, (l, id) => l.LookupID = id);
            return Records.Copy(lookup);
        }

        public bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID)
        {
            return !_server.Store.Table<DOLookupExternal>().Any(l => l.Collection == collection && !l.IsDeleted && l.LookupID != lookupID
                && string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public void DeleteLookupExternalByLookupID(int lookupID)
        {
            _server.Store.Table<DOLookupExternal>().RemoveAll(l => l.LookupID == lookupID);
        }

        /// <summary>An entry must be chosen, and one that the program itself keeps (a system lookup) may not be removed.</summary>
        public void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup)
        {
            if (lookup == null)
                throw new ValidationException("Please select the entry to delete.");
            if (lookup.IsSystem)
                throw new ValidationException("'" + lookup.Description + "' is kept by the system and cannot be removed.");
        }
    }
}
