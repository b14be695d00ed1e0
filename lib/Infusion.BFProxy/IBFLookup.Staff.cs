/*
 * Adds to IBFLookup a call, taking no arguments, that returns the list of countries.
 */
using System.Collections.Generic;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
        List<DOCountry> GetCountries();
    }
}
