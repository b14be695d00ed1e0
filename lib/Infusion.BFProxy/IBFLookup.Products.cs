using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        /// <summary>The live values of the lookup; inactive ones too when includeInactive.</summary>
        List<DOLookupExternal> GetLookupExternals(LookupExternal lookupType, bool includeInactive);
        /// <summary>Adds an active value of the given description to the lookup.</summary>
        DOLookupExternal SaveLookupExternalNew(string description, LookupExternal lookupType);
        DOLookupExternal SaveLookupExternal(DOLookupExternal lookup, LookupExternal lookupType);
        List<DOLookupInternal> GetLookupInternals(LookupInternal lookupType);
        List<DOCountry> GetCountries();
    }
}
