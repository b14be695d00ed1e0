/*
 * Passes the country list request straight to Channel and returns its result, with no caching.
 */
using System.Collections.Generic;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientLookup
    {
        public List<DOCountry> GetCountries()
        {
            return Channel.GetCountries();
        }
    }
}
