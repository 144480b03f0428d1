/*
 * Formats and checks date and time text against two shared patterns under the invariant culture,
 * so results do not depend on the machine's regional settings. Every method reads the same static
 * patterns, so setting TimeFormat or DateFormat changes every later call across the process.
 */
using System;
using System.Globalization;

namespace SyraTro.Misc
{
    public class DateTimeFormat
    {
        public DateTimeFormat() { }
        /// <summary>
        /// 24-hour clock with milliseconds, so a time renders as 14:05:09.123.
        /// </summary>
        private static string _timeFormat = "HH:mm:ss.fff";
        private static string _dateFormat = "dd/MM/yyyy";

        public static string TimeFormat { get => _timeFormat; set => _timeFormat = value; }

        public static string DateFormat { get => _dateFormat; set => _dateFormat = value; }


        public static string GetFormattedDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString(_dateFormat + " " + _timeFormat, CultureInfo.InvariantCulture);
        }

        public static string GetFormattedDateString(DateTime dateTime)
        {            
            return dateTime.ToString(_dateFormat, CultureInfo.InvariantCulture);
        }

        public static string GetFormattedTimeString(DateTime dateTime)
        {            
            return dateTime.ToString(_timeFormat, CultureInfo.InvariantCulture);
        }

        public static bool IsAllowedDateString(string date)
        {
            DateTime dateTime;
            return DateTime.TryParseExact(date, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        public static bool IsAllowedTimeString(string time)
        {
            DateTime dateTime;
            return DateTime.TryParseExact(time, _timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        public static DateTime GetDateFromString(string date)
        {
            DateTime dateTime;
            // Text that does not match gives DateTime.MinValue instead of an exception; call
            // IsAllowedDateString first when that must be told apart.
            DateTime.TryParseExact(date, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
            return dateTime;
        }

        public static DateTime GetTimeFromString(string time)
        {
            DateTime dateTime;
            // The pattern has no date part, so a matched time gets today's date; no match gives
            // DateTime.MinValue.
            DateTime.TryParseExact(time, _timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
            return dateTime;
        }
    }   
}
