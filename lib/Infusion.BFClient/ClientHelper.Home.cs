using System.Collections.Generic;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial interface IClientHelper
    {
        /// <summary>The company databases of the server the user logged in through.</summary>
        List<DODatabase> GetDatabasesLocal();
    }

    public partial class ClientHelper
    {
        public List<DODatabase> GetDatabasesLocal()
        {
            return ClientSecurity.GetDatabases();
        }
    }
}
