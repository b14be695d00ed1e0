using Microsoft.Win32;

namespace Infusion.CommonUtilities.Helpers
{
    /// <summary>Reads and writes values of this machine's registry.</summary>
    public static class RegistryHelper
    {
        /// <summary>The value of the name under the key, null when either is missing.</summary>
        public static object ReadRegistryKeyValue(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
                return key == null ? null : key.GetValue(name);
        }

        public static void SaveRegistryKeyValue(RegistryKey root, string subKey, string name, object value)
        {
            using (RegistryKey key = root.CreateSubKey(subKey))
                key.SetValue(name, value);
        }
    }
}
