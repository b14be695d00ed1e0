using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        List<DONoteValue> GetStandardNotes(InfusionEntity entity);

        DONoteValue GetStandardNote(int noteValueID);

        /// <summary>A new standard note for the entity kind, not yet saved.</summary>
        DONoteValue CreateStandardNote(InfusionEntity entity);

        void SaveStandardNote(DONoteValue note);

        void DeleteStandardNote(DONoteValue note);

        List<DOLookupInternal> GetLookupInternals(LookupInternal collection);

        /// <summary>A new lookup of the collection, not yet saved.</summary>
        DOLookupExternal CreateLookupExternal(LookupExternal collection);

        /// <summary>A new message template of the kind, not yet saved.</summary>
        DOLookupExternal CreateLookupExternal(TemplateTypes templateType);

        DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection);

        DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, TemplateTypes templateType);

        /// <summary>True when no other lookup of the collection has the code.</summary>
        bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID);

        void DeleteLookupExternalByLookupID(int lookupID);

        /// <summary>Throws ValidationException when the lookup may not be removed.</summary>
        void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup);
    }
}
