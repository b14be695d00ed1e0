using System;

namespace Infusion.CommonUtilities.Helpers
{
    public static partial class GlobalFunctions
    {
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
    }
}
