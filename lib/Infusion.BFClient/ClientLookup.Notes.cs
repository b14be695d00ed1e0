/*
 * Relays standard-note and lookup calls to Channel one for one and returns what Channel returns.
 * The one exception is SaveLookupExternal given a LookupExternal collection, which also removes
 * that collection's entry from ClientCache once the save comes back. GetLookupInternals here is
 * the fetch that GetLookupInternalsCached runs when its cache has nothing, and the int overload of
 * GetLookupInternals delegates to it.
 */
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public List<DONoteValue> GetStandardNotes(InfusionEntity entity)
        {
            return Channel.GetStandardNotes(entity);
        }

        public DONoteValue GetStandardNote(int noteValueID)
        {
            return Channel.GetStandardNote(noteValueID);
        }

        public DONoteValue CreateStandardNote(InfusionEntity entity)
        {
            return Channel.CreateStandardNote(entity);
        }

        public void SaveStandardNote(DONoteValue note)
        {
            Channel.SaveStandardNote(note);
        }

        public void DeleteStandardNote(DONoteValue note)
        {
            Channel.DeleteStandardNote(note);
        }

        /// <summary>
        /// Uncached: every call reaches Channel. GetLookupInternalsCached uses this method as its
        /// factory.
        /// </summary>
        public List<DOLookupInternal> GetLookupInternals(LookupInternal collection)
        {
            return Channel.GetLookupInternals(collection);
        }

        public DOLookupExternal CreateLookupExternal(LookupExternal collection)
        {
            return Channel.CreateLookupExternal(collection);
        }

        public DOLookupExternal CreateLookupExternal(TemplateTypes templateType)
        {
            return Channel.CreateLookupExternal(templateType);
        }

        /// <summary>Saves the entry and drops the cached copies of its list.</summary>
        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection)
        {
            // The server save runs first. If it throws, the Remove below is never reached and the
            // cached list stays as it was.
            DOLookupExternal saved = Channel.SaveLookupExternal(lookup, collection);
            // The key is the prefix built by LookupExternalsKey, e.g. "LookupExternals.X." for a
            // collection named X. GetLookupExternalsCached extends that prefix with the
            // includeInactive flag.
            ClientCache.Remove(LookupExternalsKey(collection));
            return saved;
        }

        /// <summary>
        /// This overload goes by template type and leaves ClientCache alone, so it does not drop
        /// lists cached by GetLookupExternalsCached.
        /// </summary>
        public DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, TemplateTypes templateType)
        {
            return Channel.SaveLookupExternal(lookup, templateType);
        }

        public bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID)
        {
            return Channel.IsLookupExternalCodeUnique(collection, code, lookupID);
        }

        public void DeleteLookupExternalByLookupID(int lookupID)
        {
            Channel.DeleteLookupExternalByLookupID(lookupID);
        }

        public void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup)
        {
            Channel.CanDeleteLookupExternal(collection, lookup);
        }
    }
}
