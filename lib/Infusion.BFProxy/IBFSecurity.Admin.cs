using System.Collections.Generic;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>The user names of the sessions open on the database.</summary>
        List<string> GetCurrentDatabaseUsers(DODatabase database);
    }
}
