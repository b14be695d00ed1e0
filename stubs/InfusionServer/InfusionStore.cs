// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;

namespace InfusionServer
{
    /// <summary>The server's data: one list of data objects per type.</summary>
    public partial class InfusionStore
    {
        private readonly Dictionary<Type, object> _tables = new Dictionary<Type, object>();

        public List<T> Table<T>()
        {
            object table;
            if (!_tables.TryGetValue(typeof(T), out table))
                _tables[typeof(T)] = table = new List<T>();
            return (List<T>)table;
        }
    }
}
