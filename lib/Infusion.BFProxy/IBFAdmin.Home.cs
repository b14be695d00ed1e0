using System.Data;
using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Runs a query on the company database; returns its rows.</summary>
        DataTable GetDataTable(string sql);

        /// <summary>Runs a command on the company database; returns the number of rows it affected.</summary>
        int ExecuteNonQueryInfAdmins(string sql);

        /// <summary>Creates a new company database.</summary>
        void DatabaseAdd();

        void DatabaseDelete(DODatabase database);
    }
}
