using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Infusion.BFClient
{
    /// <summary>
    /// What a *Cached method keeps on the client: the server's answer per key, asked for once. Each caller gets its
    /// own copy, so that what a screen changes on it stays out of the cache.
    /// </summary>
    internal class ClientCache<TKey, TValue> where TValue : class
    {
        private readonly Dictionary<TKey, TValue> _answers = new Dictionary<TKey, TValue>();

        public TValue Get(TKey key, Func<TValue> askServer)
        {
            TValue answer;
            lock (_answers)
            {
                if (!_answers.TryGetValue(key, out answer))
                {
                    answer = Copy(askServer());
                    if (answer != null)
                        _answers[key] = answer;
                }
            }
            return Copy(answer);
        }

        private static TValue Copy(TValue value)
        {
            if (value == null)
                return null;
            var serializer = new DataContractSerializer(typeof(TValue));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (TValue)serializer.ReadObject(stream);
            }
        }
    }
}
