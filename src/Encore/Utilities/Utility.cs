using System;

namespace Encore.Utilities
{
    /// <summary>
    /// Small conversions the business layer shares.
    /// </summary>
    public static class Utility
    {
        /// <summary>True for the digits 0 to 9.</summary>
        public static bool IsNumeric(char letter)
        {
            // ASCII digits only, unlike char.IsDigit, which also accepts digits of other scripts.
            return letter >= '0' && letter <= '9';
        }

        /// <summary>The local time of a UTC time in a time zone the offset (hours) from UTC.</summary>
        public static DateTime ToLocalTime(this DateTime utcDateTime, double tzoffset)
        {
            // 12:00 UTC at offset -5 gives 07:00; offset 5.5 adds 5 h 30 min. The kind is
            // Unspecified so it is not taken for UTC or machine local time.
            return DateTime.SpecifyKind(utcDateTime.AddHours(tzoffset), DateTimeKind.Unspecified);
        }

        /// <summary>The name of an enum value.</summary>
        public static string ConvertEnumToString<T>(T value) where T : struct
        {
            return value.ToString();
        }

        /// <summary>The UTC time of a local time in a time zone the offset (hours) from UTC.</summary>
        public static DateTime ToUTCTime(this DateTime localDateTime, double tzoffset)
        {
            // The reverse: 07:00 at offset -5 gives 12:00 UTC.
            return DateTime.SpecifyKind(localDateTime.AddHours(-tzoffset), DateTimeKind.Utc);
        }

        /// <summary>The value as a whole number; 0 when it is none.</summary>
        public static int GetSafeInt(this object value)
        {
            int result;
            // Parses the value's text: 3.5, "abc" or a number beyond the int range all give 0.
            return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
        }

        /// <summary>The value as text; empty for null.</summary>
        public static string GetSafeString(this object value)
        {
            return value != null ? value.ToString() : string.Empty;
        }

        /// <summary>The text as a time; DateTime.MinValue when it is none.</summary>
        public static DateTime GetSafeDateTime(this string value)
        {
            DateTime result;
            // Parses with the current culture; null or unparseable text gives MinValue.
            return DateTime.TryParse(value, out result) ? result : DateTime.MinValue;
        }

        /// <summary>True for a time SQL Server's datetime holds (from 1753-01-01).</summary>
        public static bool IsSqlDateTime(this string value)
        {
            // MinValue is below 1753, so null or unparseable text gives false.
            return value.GetSafeDateTime() >= new DateTime(1753, 1, 1);
        }
    }
}
