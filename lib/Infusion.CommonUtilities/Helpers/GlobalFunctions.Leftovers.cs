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
}
