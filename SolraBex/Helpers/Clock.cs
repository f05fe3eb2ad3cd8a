/*
 * Supplies the current local and UTC time, and decides whether the local time falls inside a
 * nightly non-business window or, optionally, on a weekend.
 */
using System;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Helpers
{
    public class Clock : IClock
    {
        private const int TwelveHourWindow = 12;
        private const int MaxNonBusinessHoursOffsetValue = 22;
        private const int MinNonBusinessHoursOffsetValue = 17;

        private readonly IAppSettings _appSettings;

        public Clock(IAppSettings appSettings)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        public DateTimeOffset Now => DateTimeOffset.Now;

        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;

        public bool IsNonBusinessHours(bool appliesToWeekends = false)
        {
            var now = Now;

            // When appliesToWeekends is false, all of Saturday and Sunday count as non-business.
            // When it is true, weekends use the same hour window as weekdays.
            if (!appliesToWeekends)
            {
                if (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday)
                {
                    return true;
                }
            }

            // The configured start hour is clamped to the range 17 to 22, and the window runs from
            // that hour until twelve hours before it on the next morning. For example, a setting
            // of 20 gives 20:00 to 08:00, so 21:30 and 07:59 return true and 08:00 returns false.
            // A setting of 30 becomes 22, and a setting of 10 becomes 17.
            var startHours = Math.Max(Math.Min(_appSettings.NonBusinessHoursOffsetInHours, MaxNonBusinessHoursOffsetValue), MinNonBusinessHoursOffsetValue);
            var tod = now.TimeOfDay;
            var start = TimeSpan.FromHours(startHours);
            var end = TimeSpan.FromHours(startHours - TwelveHourWindow);
            return tod >= start || tod < end;
        }
    }
}
