using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using Infusion.CommonUtilities.ConfigSections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace Infusion.CommonUtilities.Helpers
{
    public static partial class GlobalFunctions
    {
        public static DateTime FirstOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastOfMonth(this DateTime date)
        {
            return FirstOfMonth(date).AddMonths(1).AddDays(-1);
        }

        /// <summary>The path of the named updater program, installed beside this one.</summary>
        public static string GetUpdaterPath(string updaterName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, updaterName + ".exe");
        }

        /// <summary>The path of the named troubleshooting program, installed beside this one.</summary>
        public static string GetTroubleshooterPath(string troubleshooterName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, troubleshooterName + ".exe");
        }

        public static string ReadXMLDoc(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>A copy of a data object and all it holds, made by serializing it.</summary>
        public static T DeepClone<T>(this T source)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>Writes to the machine's log when the server can't be told.</summary>
    public static class WindowsLogHelper
    {
        public static void LogEvent(Exception ex, EventCategory category)
        {
            Trace.TraceError("{0}: {1}", category, ex);
        }
    }

    public static class ResourceManagementHelper
    {
        /// <summary>Appends the stream's bytes to the file in the folder; returns how many were written.</summary>
        /// <summary>Adds a server definition to the client's settings (user level), or replaces the one of that name.</summary>
        public static void AddServiceToClientConfig(string name, string server, int port, string protocol)
        {
            Configuration config = OpenClientConfig();
            ClientConfigSection section = ClientSection(config);
            section.Services.Add(new ConfigService { Name = name, Server = server, Port = port.ToString(), Protocol = protocol });
            SaveClientConfig(config, section);
        }

        public static void DeleteAllFromClientConfig()
        {
            Configuration config = OpenClientConfig();
            ClientConfigSection section = ClientSection(config);
            section.Services.Clear();
            SaveClientConfig(config, section);
        }

        public static Configuration OpenClientConfig()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
        }

        /// <summary>Writes the section to the user's settings, even where it still equals the program's defaults.</summary>
        private static void SaveClientConfig(Configuration config, ClientConfigSection section)
        {
            section.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(ClientConfigSection.SectionName);
        }

        public static ClientConfigSection ClientSection(Configuration config)
        {
            return (ClientConfigSection)config.GetSection(ClientConfigSection.SectionName);
        }

        public static int SaveFileFromStreamAppend(MemoryStream stream, string folder, string fileName)
        {
            byte[] bytes = stream.ToArray();
            using (var file = new FileStream(Path.Combine(folder, fileName), FileMode.Append, FileAccess.Write))
                file.Write(bytes, 0, bytes.Length);
            return bytes.Length;
        }

        public static byte[] ReadFileToBinaryData(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        /// <summary>The path with a mapped network drive replaced by the share it is mapped to, so other machines can reach it.</summary>
        public static string GetUNCPath(string path)
        {
            string root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\") || new DriveInfo(root).DriveType != DriveType.Network)
                return path;
            var share = new StringBuilder(512);
            int length = share.Capacity;
            if (WNetGetConnection(root.TrimEnd('\\'), share, ref length) != 0)
                return path;
            return Path.Combine(share.ToString(), path.Substring(root.Length));
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>The image scaled down to fit the size given, in the format of the extension given.</summary>
        public static byte[] CreateThumbnail(string extension, byte[] imageData, int width, int height)
        {
            using (var image = Image.FromStream(new MemoryStream(imageData)))
            {
                double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
                using (var thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (var stream = new MemoryStream())
                {
                    thumbnail.Save(stream, extension == ".png" ? ImageFormat.Png : ImageFormat.Jpeg);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>The file's content, to send to the server.</summary>
        public static MemoryStream GetStreamFromFile(string folder, string fileName)
        {
            return new MemoryStream(File.ReadAllBytes(Path.Combine(folder, fileName)));
        }

        /// <summary>Opens the file with the program the system has for it.</summary>
        public static void RunProcess(string fileName)
        {
            System.Diagnostics.Process.Start(fileName);
        }
    }
}
