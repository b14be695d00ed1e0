using System;
using System.Collections.Generic;
using System.Globalization;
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

        /// <summary>Asks Yahoo Finance how many units of toCurrency one unit of fromCurrency buys now.</summary>
        public static double GetLatestYahooExchangeRate(string fromCurrency, string toCurrency)
        {
            using (var client = new WebClient())
            {
                string quote = client.DownloadString(string.Format("http://download.finance.yahoo.com/d/quotes.csv?s={0}{1}=X&f=l1", fromCurrency, toCurrency));
                return double.Parse(quote.Trim(), CultureInfo.InvariantCulture);
            }
        }
    }
}
