/*
 * Builds and parses seven-field schedule expressions in the order second, minute, hour, day of
 * month, month, day of week and year, with each field held as a string. Static factory methods
 * start from the all-"*" default and fill one to three fields. They do this through three private
 * formatters that range-check the numbers and emit a single value, an offset/increment pair or a
 * start-end range. TryParse reads the same seven fields back from whitespace-separated text,
 * ToString joins them with single spaces, and Equals compares all seven field strings.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Intervals
{
    public class IntervalExpression : IEquatable<IntervalExpression>
    {
        /// <summary>
        /// Inclusive bounds handed to the formatters for each field; a formatter throws
        /// ArgumentOutOfRangeException when a value falls outside its field's pair.
        /// </summary>
        private const int MaxSeconds = 59;
        private const int MinSeconds = 0;
        private const int MaxMinutes = 59;
        private const int MinMinutes = 0;
        private const int MaxHours = 23;
        private const int MinHours = 0;
        private const int MaxDays = 31;
        private const int MinDays = 0;
        /// <summary>
        /// Day-of-week bounds come from the platform's DayOfWeek enum, where Sunday is 0 and
        /// Saturday is 6, so a weekly trigger stores the enum's numeric value.
        /// </summary>
        private const int MinDaysOfWeek = (int) System.DayOfWeek.Sunday;
        private const int MaxDaysOfWeek = (int) System.DayOfWeek.Saturday;

        /// <summary>
        /// Separator that ToString writes between fields; the parsing pattern accepts a whitespace
        /// character between fields, so text built here parses back.
        /// </summary>
        private const string ExpressionBoundary = " ";


        /// <summary>
        /// Seven named groups of one or more non-whitespace characters, each but the last followed
        /// by one whitespace character; a new Regex is built on each read of this property.
        /// </summary>
        private static Regex IntervalExpressionRegex {
            get {
                return new Regex(@"(?<second>[\S]+)\s"+
                                  @"(?<minute>[\S]+)\s" +
                                  @"(?<hour>[\S]+)\s" +
                                  @"(?<dayOfMonth>[\S]+)\s" +
                                  @"(?<month>[\S]+)\s" +
                                  @"(?<dayOfWeek>[\S]+)\s" +
                                  @"(?<year>[\S]+)",
                    RegexOptions.Compiled);
            }
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers every "incrementSeconds" seconds
        /// </summary>
        /// <param name="offset">0-59 to offset by</param>
        /// <param name="incrementSeconds">Number of seconds between triggers. 1-59</param>
        /// <returns></returns>
        public static IntervalExpression CreateSecondsTrigger(int offset, int incrementSeconds) {

            // Only Second is set and the other six fields keep their "*" default. Example: offset
            // 5 and increment 15 give Second "5/15" and ToString "5/15 * * * * * *".
            var intervalExpression = new IntervalExpression {
                Second = CreateIncrementValueTrigger("Second", offset, incrementSeconds, MinSeconds, MaxSeconds)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers at the same Minute every hour
        /// </summary>
        /// <param name="atMinute">0-59</param>
        /// <returns></returns>
        public static IntervalExpression CreateMinuteTrigger(int atMinute) {
            // Example: atMinute 30 gives "* 30 * * * * *", while 60 throws from the range check in
            // CreateSpecificValueTrigger.
            var intervalExpression = new IntervalExpression {
                Minute = CreateSpecificValueTrigger("Minute", atMinute, MinMinutes, MaxMinutes),
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers every "incrementMinutes" minutes
        /// </summary>
        /// <param name="offset">0-59 to offset by</param>
        /// <param name="incrementMinute">Number of minutes between triggers. 1-59</param>
        /// <returns></returns>
        public static IntervalExpression CreateMinuteTrigger(int offset, int incrementMinute) {

            // Example: offset 0 and increment 10 give Minute "0/10"; the increment must lie within
            // 0-59.
            var intervalExpression = new IntervalExpression {
                Minute = CreateIncrementValueTrigger("Minute", offset, incrementMinute, MinMinutes, MaxMinutes)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers between the specified minutes.
        /// </summary>
        /// <param name="rangeMinutes"> Min: 0, Max: 59</param>
        /// <returns></returns>
        public static IntervalExpression CreateMinuteTrigger(Range<int> rangeMinutes) {
            // Null is rejected here because CreateRangeValueTrigger reads Start and End without
            // checking the range itself.
            if (rangeMinutes == null) {
                throw new ArgumentNullException(nameof(rangeMinutes));
            }

            // Example: a range from 10 to 20 gives Minute "10-20"; Start is compared with 0 and
            // End with 59.
            var intervalExpression = new IntervalExpression {
                Minute = CreateRangeValueTrigger("Minute", rangeMinutes, MinMinutes, MaxMinutes)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers at the same Hour every day
        /// </summary>
        /// <param name="atHour">0-23</param>
        /// <returns></returns>
        public static IntervalExpression CreateHourTrigger(int atHour) {
            // Same specific-value formatting as the minute trigger, bounded to 0-23, so atHour 24
            // throws.
            var intervalExpression = new IntervalExpression {
                Hour = CreateSpecificValueTrigger("Hour", atHour, MinHours, MaxHours)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers every "incrementHour" hours
        /// </summary>
        /// <param name="offset">0-23 to offset by</param>
        /// <param name="incrementHour">Number of hours between triggers. 1-23</param>
        /// <returns></returns>
        public static IntervalExpression CreateHourTrigger(int offset, int incrementHour) {

            // Example: offset 0 and increment 6 give Hour "0/6".
            IntervalExpression intervalExpression = new IntervalExpression
            {
                Hour = CreateIncrementValueTrigger("Hour", offset, incrementHour, MinHours, MaxHours)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers between the specified hours.
        /// </summary>
        /// <param name="rangeHours">Min: 0, Max: 23</param>
        /// <returns></returns>
        public static IntervalExpression CreateHourTrigger(Range<int> rangeHours) {
            if (rangeHours == null) {
                throw new ArgumentNullException(nameof(rangeHours));
            }

            // Start is compared with 0 and End with 23. Example: 9 to 17 gives Hour "9-17".
            IntervalExpression intervalExpression = new IntervalExpression
            {
                Hour = CreateRangeValueTrigger("Hour", rangeHours, MinHours, MaxHours)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers every "dayIncrements" days at the specified time
        /// </summary>
        /// <param name="atMinute">0-59 to trigger</param>
        /// <param name="atHour">0-23 to trigger</param>
        /// <param name="dayIncrements">1-31 Number of days between triggers</param>
        /// <returns></returns>
        public static IntervalExpression CreateDailyTrigger(int atMinute, int atHour, int dayIncrements = 1) {

            // Initializers run in order, so an out-of-range minute throws before the hour is
            // checked. The day-of-month offset is fixed at MinDays. Example: atMinute 30, atHour 2
            // and the default increment 1 give "* 30 2 0/1 * * *".
            IntervalExpression intervalExpression = new IntervalExpression
            {
                Minute = CreateSpecificValueTrigger("Minute", atMinute, MinMinutes, MaxMinutes),
                Hour = CreateSpecificValueTrigger("Hour", atHour, MinHours, MaxHours),
                DayOfMonth = CreateIncrementValueTrigger("DayOfMonth", MinDays, dayIncrements, MinDays, MaxDays)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Constructs an <see cref="IntervalExpression"/> that triggers every week on day "onDay" at the specified time
        /// </summary>
        /// <param name="atMinute">0-59 to trigger</param>
        /// <param name="atHour">0-23 to trigger</param>
        /// <param name="onDay">SUN-SAT to trigger</param>
        /// <returns></returns>
        public static IntervalExpression CreateWeeklyTrigger(int atMinute, int atHour, DayOfWeek onDay) {
            // Example: minute 0, hour 9 and Monday give "* 0 9 * * 1 *"; DayOfMonth and Month stay
            // "*".
            var intervalExpression = new IntervalExpression {
                Minute = CreateSpecificValueTrigger("Minute", atMinute, MinMinutes, MaxMinutes),
                Hour = CreateSpecificValueTrigger("Hour", atHour, MinHours, MaxHours),
                DayOfWeek = CreateSpecificValueTrigger("DayOfWeek", (int)onDay, MinDaysOfWeek, MaxDaysOfWeek)
            };

            return intervalExpression;
        }

        /// <summary>
        /// Returns false rather than throwing for unusable text: null, empty, or text without seven
        /// whitespace-separated tokens. Group values are copied as written, so the field contents
        /// are not range-checked here.
        /// </summary>
        public static bool TryParse([CanBeNull]string expression, [CanBeNull]out IntervalExpression interval)
        {
            // Cleared first so that each false return leaves the out value null.
            interval = null;
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            // Each group needs at least one character, so the private setters below always receive
            // non-empty strings.
            var match = IntervalExpressionRegex.Match(expression);
            if (match.Success)
            {
                interval = new IntervalExpression
                {
                    Second    = match.Groups["second"].Value,
                    Minute    = match.Groups["minute"].Value,
                    Hour      = match.Groups["hour"].Value,
                    DayOfMonth= match.Groups["dayOfMonth"].Value,
                    Month     = match.Groups["month"].Value,
                    DayOfWeek = match.Groups["dayOfWeek"].Value,
                    Year      = match.Groups["year"].Value
                };
            }

            // Success is judged by whether an interval was built, which happens only when the
            // pattern matched.
            return interval != null;
        }


        /// <summary>
        /// Shared range check for every numeric field. The value must lie within [min, max]
        /// inclusive, and fieldName only feeds the message. The number is returned as text, so 7
        /// becomes "7".
        /// </summary>
        private static string CreateSpecificValueTrigger(string fieldName, int value, int min, int max)
        {
            if (value < min || value > max) {
                throw new ArgumentOutOfRangeException($"{fieldName} value should be in the range [{min} - {max}] (inclusive); but was {value}");
            }

            return value.ToString();
        }

        /// <summary>
        /// The increment passes through CreateSpecificValueTrigger for its range check, and the
        /// offset is written before the slash. Example: offset 5 and increment 20 for minutes give
        /// "5/20", while an increment of 60 throws.
        /// </summary>
        private static string CreateIncrementValueTrigger(string fieldName, int offset, int incrementValue, int min, int max) {
            return $"{offset}/{CreateSpecificValueTrigger(fieldName, incrementValue, min, max)}";
        }

        /// <summary>
        /// Compares Start with min and End with max, then writes "Start-End". Example: 0 to 59 for
        /// minutes gives "0-59".
        /// </summary>
        private static string CreateRangeValueTrigger(string fieldName, Range<int> range, int min, int max) {
            if (range.Start < min || range.End > max)
            {
                throw new ArgumentOutOfRangeException($"Range value for {fieldName} value should be in the range [{min} - {max}] (inclusive); but was [{range.Start} - {range.End}]");
            }
            return $"{range.Start}-{range.End}";
        }

        /// <summary>
        /// Setters are private, so the fields change only through the constructor or through object
        /// initializers inside this class, which the factories and TryParse use.
        /// </summary>
        public string Second { get; private set; }
        public string Minute { get; private set; }
        public string Hour { get; private set; }
        public string DayOfMonth { get; private set; }
        public string Month { get; private set; }
        public string DayOfWeek { get; private set; }
        public string Year { get; private set; }

        /// <summary>
        /// Each field defaults to "*", so callers name only the fields they want to restrict. A
        /// null field throws, which keeps every property a string for ToString and Equals.
        /// </summary>
        public IntervalExpression(
            string second = "*", 
            string minute = "*", 
            string hour = "*", 
            string dayOfMonth = "*", 
            string month = "*",
            string dayOfWeek = "*",
            string year = "*") {
            if (second == null) {
                throw new ArgumentNullException(nameof(second));
            }

            if (minute == null) {
                throw new ArgumentNullException(nameof(minute));
            }

            if (hour == null) {
                throw new ArgumentNullException(nameof(hour));
            }

            if (dayOfMonth == null) {
                throw new ArgumentNullException(nameof(dayOfMonth));
            }

            if (month == null) {
                throw new ArgumentNullException(nameof(month));
            }

            if (dayOfWeek == null) {
                throw new ArgumentNullException(nameof(dayOfWeek));
            }

            if (year == null) {
                throw new ArgumentNullException(nameof(year));
            }

            Second = second;
            Minute = minute;
            Hour = hour;
            DayOfMonth = dayOfMonth;
            Month = month;
            DayOfWeek = dayOfWeek;
            Year = year;
        }

        /// <summary>
        /// Compares all seven fields with ordinal, case-sensitive string equality, so "5" and "05"
        /// are unequal; a null argument returns false.
        /// </summary>
        public bool Equals([CanBeNull]IntervalExpression otherExpression)
        {
            if (otherExpression == null)
            {
                return false;
            }
            return string.Equals(Second, otherExpression.Second) &&
                   string.Equals(Minute, otherExpression.Minute) &&
                   string.Equals(Hour, otherExpression.Hour) &&
                   string.Equals(DayOfMonth, otherExpression.DayOfMonth) &&
                   string.Equals(Month, otherExpression.Month) &&
                   string.Equals(DayOfWeek, otherExpression.DayOfWeek) &&
                   string.Equals(Year, otherExpression.Year);
        }

        /// <summary>
        /// Writes the fields in the order the parsing pattern reads them. For fields that are
        /// non-empty and free of whitespace, TryParse on this output yields an equal expression.
        /// </summary>
        public override string ToString() {
            return Second            + ExpressionBoundary +
                   Minute            + ExpressionBoundary +
                   Hour              + ExpressionBoundary +
                   DayOfMonth        + ExpressionBoundary +
                   Month             + ExpressionBoundary +
                   DayOfWeek         + ExpressionBoundary +
                   Year;
        }
    }
}
