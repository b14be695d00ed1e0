using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Infusion.CommonUtilities.Helpers
{
    public static class GlobalFunctions
    {
        public static DateTime FirstOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastOfMonth(this DateTime date)
        {
            return FirstOfMonth(date).AddMonths(1).AddDays(-1);
        }

        /// <summary>The dates from one date to another: each month's last day (monthEnds), else each day.</summary>
        public static List<DateTime> GetDateRange(this DateTime from, DateTime to, bool monthEnds)
        {
            var dates = new List<DateTime>();
            if (monthEnds)
                for (DateTime month = FirstOfMonth(from); month <= to; month = month.AddMonths(1))
                    dates.Add(LastOfMonth(month));
            else
                for (DateTime day = from.Date; day <= to; day = day.AddDays(1))
                    dates.Add(day);
            return dates;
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
        public static int SaveFileFromStreamAppend(MemoryStream stream, string folder, string fileName)
        {
            byte[] bytes = stream.ToArray();
            using (var file = new FileStream(Path.Combine(folder, fileName), FileMode.Append, FileAccess.Write))
                file.Write(bytes, 0, bytes.Length);
            return bytes.Length;
        }
    }
}
