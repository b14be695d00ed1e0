/*
 * Database-level admin calls: a SQL string read into a DataTable, a SQL string run for an int
 * count, and adding or deleting a database, each passed unchanged to the IBFAdmin service held in
 * Channel.
 */
using System.Data;
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public DataTable GetDataTable(string sql) { return Channel.GetDataTable(sql); }
        public int ExecuteNonQueryInfAdmins(string sql) { return Channel.ExecuteNonQueryInfAdmins(sql); }
        public void DatabaseAdd() { Channel.DatabaseAdd(); }
        public void DatabaseDelete(DODatabase database) { Channel.DatabaseDelete(database); }
    }
}
