// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace InfusionServer
{
    /// <summary>
    /// What crosses between the client and the server is a copy, as over the wire: the store keeps its own objects and
    /// hands out copies of them.
    /// </summary>
    internal static class StoreCopies
    {
        public static T Copy<T>(T item) where T : class
        {
            if (item == null)
                return null;
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, item);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        public static List<T> Copies<T>(this IEnumerable<T> items) where T : class
        {
            return items.Select(Copy).ToList();
        }

        /// <summary>Keeps a copy of the item in the table in place of the one of its ID, giving it the next ID when it has none.</summary>
        public static T Save<T>(this List<T> table, T item, Func<T, int> id, Action<T, int> setID) where T : class
        {
            item = Copy(item);
            if (id(item) == 0)
                setID(item, table.Select(id).DefaultIfEmpty().Max() + 1);
            int index = table.FindIndex(x => id(x) == id(item));
            if (index < 0)
                table.Add(item);
            else
                table[index] = item;
            return Copy(item);
        }
    }
}
