// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFLookup
    {
        public List<DOCountry> GetCountries()
        {
            return Records.CopyAll(_server.Store.Table<DOCountry>());
        }
    }
}
