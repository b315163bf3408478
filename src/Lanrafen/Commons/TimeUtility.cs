using System;
using System.Globalization;

namespace Lanrafen.Commons
{
    public static class TimeUtility
    {
        /// <summary>
        /// Parses a date string (e.g. the "u" form "yyyy-MM-dd HH:mm:ssZ"); a date without zone is
        /// taken as UTC. toLocalTime false keeps the clock time in UTC.
        /// </summary>
        public static DateTime ParseDate(string s, bool toLocalTime = true)
        {
            var date = DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return toLocalTime ? date.ToLocalTime() : date;
        }

        /// <summary>
        /// The current UTC time in the given format.
        /// </summary>
        public static string NowString(string format)
        {
            return DateTime.UtcNow.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string FormatString(DateTime d, string format)
        {
            return d.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
