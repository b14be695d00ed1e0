using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>A new, unsaved entry of the lookup list.</summary>
        DOLookupExternal CreateLookupExternal(LookupExternal collection);

        /// <summary>Saves the entry into the list (a new one gets its LookupID) and returns it as saved.</summary>
        DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal collection);

        /// <summary>True when no other live entry of the list has the code.</summary>
        bool IsLookupExternalCodeUnique(LookupExternal collection, string code, int lookupID);

        /// <summary>Throws ValidationException, with the reason, when the entry can't be deleted.</summary>
        void CanDeleteLookupExternal(LookupExternal collection, DOLookupExternal lookup);

        List<DOLookupExternal> GetLookupExternals(LookupExternal collection, bool includeDeleted);

        List<DOLookupInternal> GetLookupInternals(LookupInternal collection);
    }
}
