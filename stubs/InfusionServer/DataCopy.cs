// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace InfusionServer
{
    /// <summary>
    /// What crosses between client and server is a copy, as it is over the wire: a client never holds the store's
    /// own object, so only what it saves reaches the store.
    /// </summary>
    internal static class DataCopy
    {
        public static T Of<T>(T item) where T : class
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

        public static List<T> All<T>(IEnumerable<T> items) where T : class
        {
            return items.Select(Of).ToList();
        }
    }

    /// <summary>A user's membership of a security group.</summary>
    internal class SecurityGroupMember
    {
        public int SecurityGroupID { get; set; }
        public int UserID { get; set; }
    }
}
