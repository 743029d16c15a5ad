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
            return letter >= '0' && letter <= '9';
        }

        /// <summary>The local time of a UTC time in a time zone the offset (hours) from UTC.</summary>
        public static DateTime ToLocalTime(DateTime utcDateTime, double tzoffset)
        {
            return DateTime.SpecifyKind(utcDateTime.AddHours(tzoffset), DateTimeKind.Unspecified);
        }
    }
}
