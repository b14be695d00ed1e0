// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFAdmin
    {
        // The stand-in's store has no SQL engine: it reads the two statements it can run over its tables.
        private static readonly Regex SelectAll = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteAll = new Regex(@"^\s*DELETE\s+FROM\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>The rows of a table ("SELECT * FROM DOCustomer"), one column per plain member of its data object.</summary>
        public DataTable GetDataTable(string sql)
        {
            IList rows = _server.Store.Table(Statement(SelectAll, sql));
            Type rowType = rows.GetType().GetGenericArguments()[0];
            PropertyInfo[] columns = rowType.GetProperties().Where(p => p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType)).ToArray();
            var table = new DataTable(rowType.Name);
            foreach (PropertyInfo column in columns)
                table.Columns.Add(column.Name, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType);
            foreach (object row in rows)
                table.Rows.Add(columns.Select(c => c.GetValue(row, null) ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>Empties a table ("DELETE FROM DOCustomer"); returns the number of rows deleted.</summary>
        public int ExecuteNonQueryInfAdmins(string sql)
        {
            IList rows = _server.Store.Table(Statement(DeleteAll, sql));
            int count = rows.Count;
            rows.Clear();
            return count;
        }

        /// <summary>Adds a company database under the next key.</summary>
        public void DatabaseAdd()
        {
            var databases = _server.Store.Table<DODatabase>();
            int key = databases.Select(d => d.DatabaseKey).DefaultIfEmpty().Max() + 1;
            databases.Add(new DODatabase("New Company " + key, key, string.Format("InfusionCompany{0:0000}", key)));
        }

        public void DatabaseDelete(DODatabase database)
        {
            _server.Store.Table<DODatabase>().RemoveAll(d => d.DatabaseKey == database.DatabaseKey);
        }

        private static string Statement(Regex statement, string sql)
        {
            Match match = statement.Match(sql);
            if (!match.Success)
                throw new NotSupportedException("The server runs only SELECT * FROM <table> and DELETE FROM <table>.");
            return match.Groups[1].Value;
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }
}
