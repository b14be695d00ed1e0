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
    }
}
