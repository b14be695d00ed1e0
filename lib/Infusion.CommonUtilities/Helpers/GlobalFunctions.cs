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

        /// <summary>
        /// The whole years from one date to the other; or the months left over after the years; or the days left
        /// over after the months (as a span reads "n years, n months, n days").
        /// </summary>
        public static int DateDifference(DateTime from, DateTime to, DateIntervalType interval)
        {
            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (to.Day < from.Day)
                months--;
            switch (interval)
            {
                case DateIntervalType.Year:
                    return months / 12;
                case DateIntervalType.Month:
                    return months % 12;
                default:
                    return (to.Date - from.Date.AddMonths(months)).Days;
            }
        }

        /// <summary>The day the next tax return is due: the given number of months after the last close-off.</summary>
        public static DateTime GetNextTaxReturnDueDate(DateTime lastClosedOff, int returnFrequencyMonths)
        {
            return lastClosedOff.AddMonths(returnFrequencyMonths);
        }

        /// <summary>The date the given number of days, weeks, months or years after the date.</summary>
        public static DateTime CalculateNextDate(DateTime from, int frequency, AssetFinanceFreqType frequencyType)
        {
            switch (frequencyType)
            {
                case AssetFinanceFreqType.Days:
                    return from.AddDays(frequency);
                case AssetFinanceFreqType.Weeks:
                    return from.AddDays(7 * frequency);
                case AssetFinanceFreqType.Months:
                    return from.AddMonths(frequency);
                default:
                    return from.AddYears(frequency);
            }
        }

        /// <summary>The value without tax of a purchase whose price includes tax at the rate (a percentage).</summary>
        public static double CalculateTaxInclusivePurchase(double valueIncludingTax, double taxRate)
        {
            return Math.Round(valueIncludingTax / (1 + taxRate / 100), 2);
        }

        /// <summary>The price including tax at the rate (a percentage) of a purchase valued without tax.</summary>
        public static double CalculateOriginalPurchase(double valueExcludingTax, double taxRate)
        {
            return Math.Round(valueExcludingTax * (1 + taxRate / 100), 2);
        }

        /// <summary>
        /// The digits a part of a bank account number has in the country: New Zealand's are bank 2, branch 4,
        /// account 7 and suffix 3; Australia's BSB is bank 3 and branch 3, with an account of up to 9; elsewhere
        /// the whole number is the account.
        /// </summary>
        public static int GetBankAccountPartLength(string countryName, BankAccountPart part)
        {
            int[] lengths;
            switch (countryName)
            {
                case "New Zealand":
                    lengths = new[] { 2, 4, 7, 3 };
                    break;
                case "Australia":
                    lengths = new[] { 3, 3, 9, 0 };
                    break;
                default:
                    lengths = new[] { 0, 0, 34, 0 };
                    break;
            }
            return lengths[(int)part];
        }

        /// <summary>The part of the bank account number (parts written apart by '-', or else in the country's lengths).</summary>
        public static string GetBankAccountPart(string countryName, string bankAccountNumber, BankAccountPart part)
        {
            if (string.IsNullOrEmpty(bankAccountNumber))
                return string.Empty;
            if (bankAccountNumber.Contains("-"))
            {
                string[] parts = bankAccountNumber.Split('-');
                return (int)part < parts.Length ? parts[(int)part] : string.Empty;
            }
            int start = 0;
            for (var p = BankAccountPart.BankID; p < part; p++)
                start += GetBankAccountPartLength(countryName, p);
            if (start >= bankAccountNumber.Length)
                return string.Empty;
            return bankAccountNumber.Substring(start, Math.Min(GetBankAccountPartLength(countryName, part), bankAccountNumber.Length - start));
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
