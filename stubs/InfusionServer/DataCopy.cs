// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Reflection;

namespace InfusionServer
{
    /// <summary>
    /// Copies a data object, member by member, as the service boundary does: the client and the store never share
    /// the instance of a record.
    /// </summary>
    public static class DataCopy
    {
        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static T Of<T>(T item) where T : class
        {
            return item == null ? null : (T)_memberwiseClone.Invoke(item, null);
        }
    }
}
