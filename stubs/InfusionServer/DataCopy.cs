// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.IO;
using System.Runtime.Serialization;

namespace InfusionServer
{
    /// <summary>
    /// Copies a data object as the service boundary does (the client and the store never share an instance).
    /// </summary>
    public static class DataCopy
    {
        public static T Of<T>(T item) where T : class
        {
            if (item == null)
                return null;
            var serializer = new DataContractSerializer(item.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, item);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
