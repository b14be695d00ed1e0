using System;
using System.Collections.Generic;

namespace Infusion.BFClient
{
    /// <summary>What the client keeps of the server's answers behind its *Cached calls, until ClearCache.</summary>
    public static class ClientCache
    {
        private static readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public static T Get<T>(string key, Func<T> fetch)
        {
            lock (_entries)
            {
                object value;
                if (!_entries.TryGetValue(key, out value))
                    _entries[key] = value = fetch();
                return (T)value;
            }
        }

        public static void Clear()
        {
            lock (_entries)
                _entries.Clear();
        }
    }
}
