using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Infusion.BFClient
{
    /// <summary>
    /// What the client keeps of the server's answers behind its *Cached calls, asked for once per key until
    /// ClearCache. Each caller gets its own copy, so that what a screen changes on it stays out of the cache.
    /// </summary>
    public static class ClientCache
    {
        private static readonly Dictionary<string, object> _answers = new Dictionary<string, object>();

        public static T Get<T>(string key, Func<T> askServer) where T : class
        {
            object answer;
            lock (_answers)
            {
                if (!_answers.TryGetValue(key, out answer))
                {
                    answer = Copy(askServer());
                    if (answer != null)
                        _answers[key] = answer;
                }
            }
            return Copy((T)answer);
        }

        /// <summary>Forgets the answers whose keys start with the prefix.</summary>
        public static void Remove(string keyPrefix)
        {
            lock (_answers)
            {
                foreach (string key in new List<string>(_answers.Keys))
                    if (key.StartsWith(keyPrefix))
                        _answers.Remove(key);
            }
        }

        public static void Clear()
        {
            lock (_answers)
                _answers.Clear();
        }

        private static T Copy<T>(T value) where T : class
        {
            if (value == null)
                return null;
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
