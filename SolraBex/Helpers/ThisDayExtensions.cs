/*
 * Formatting helpers. One returns a month name for a month number, taken from a culture's date
 * format and possibly shortened. The other builds a label for one year or a range of years from
 * two year strings, using a localized format.
 */
using System;
using System.Globalization;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Helpers
{
    public static class ThisDayExtensions
    {
        public static string MonthSubstring(this int month, int startIndex, int length, CultureInfo? culture = null )
        {
            // Month numbers from 1 to 13 are accepted; 13 covers calendars with a thirteenth
            // month. Any number outside that range returns an empty string.
            if (month < 1 || month > 13)
            {
                return string.Empty;
            }

            culture = culture ?? CultureInfo.CurrentUICulture;
            var monthString = culture.DateTimeFormat.GetMonthName(month);
            // The name is cut only when it is longer than length. For example, "September" with
            // startIndex 0 and length 3 gives "Sep", while "May" with length 3 is returned
            // unchanged.
            if (monthString.Length > length)
            {
                monthString = monthString.Substring(startIndex, length);
            }

            return monthString;
        }

        public static string ToThisDayYearString(this string startYear, string endYear)
        {
            if (startYear == null) {
                throw new ArgumentNullException(nameof(startYear));
            }

            if (endYear == null) {
                throw new ArgumentNullException(nameof(endYear));
            }

            // After the null checks, an empty string on either side gives an empty result.
            if (string.IsNullOrEmpty(startYear) || 
                string.IsNullOrEmpty(endYear))
            {
                return string.Empty;
            }

            // Two equal strings, such as the same year given twice, return that year alone.
            if (startYear.Equals(endYear))
            {
                return startYear;
            }

            // The start year and then the end year are passed, in that order, as arguments to the
            // localized format string.
            return string.Format(Strings.clouddrive_desktop_statuspopup_notification_thisdayyearformat, startYear, endYear);
        }
    }
}
