using System;
using System.Collections.Generic;
using System.Net;

namespace Infusion.CommonUtilities.Helpers
{
    public static partial class GlobalFunctions
    {
        /// <summary>One date a month, from the month of from to the month of to: the first of each month, or its last day.</summary>
        public static List<DateTime> GetDateRange(this DateTime from, DateTime to, bool lastDayOfMonth)
        {
            var dates = new List<DateTime>();
            for (DateTime month = FirstOfMonth(from); month <= FirstOfMonth(to); month = month.AddMonths(1))
                dates.Add(lastDayOfMonth ? LastOfMonth(month) : month);
            return dates;
        }

        /// <summary>
        /// The latest rate from the online exchange-rate service. No such service is reachable from this program's
        /// machines, so it always refuses; the screens then take the rate the user enters.
        /// </summary>
        public static double GetLatestYahooExchangeRate(string fromCurrency, string toCurrency)
        {
            throw new WebException(string.Format("The exchange-rate service could not be reached for {0} to {1}.", fromCurrency, toCurrency));
        }
    }
}
