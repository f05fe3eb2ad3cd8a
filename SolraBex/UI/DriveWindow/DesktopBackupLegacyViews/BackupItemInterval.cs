/*
 * Holds a backup schedule choice as an option, a time of day and a weekday, and converts between
 * it and the IntervalExpression text stored on a schedule record. The record and string
 * constructors parse an interval through IntervalExpression.TryParse and ToBackupItemInterval.
 * They fall back to Immediate, the current time and Sunday when the string cannot be parsed, and
 * SetContext does the same for an empty one. SetContext also keeps the record so that
 * IntervalOptionDidChange can compare the current Option with the record's stored one.
 * ConvertToIntervalExpression goes the other way, turning the current option into an expression.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public class BackupItemInterval : ReactiveLiteObject
    {
        /// <summary>
        /// Set only through SetContext. It stays null after the parameterless and string
        /// constructors, so IntervalOptionDidChange then reports false.
        /// </summary>
        private IScheduleRecord _scheduleRecord;
        
        private IntervalOption _option;
        
        private DateTimeOffset _time;
        
        private DayOfWeek _day;

        [ExcludeFromCodeCoverage]
        public IntervalOption Option
        {
            get => _option;
            set => this.RaiseAndSetIfChanged(ref _option, value); 
        }

        [ExcludeFromCodeCoverage]
        public DateTimeOffset Time
        {
            get => _time;
            set => this.RaiseAndSetIfChanged(ref _time, value);
        }

        [ExcludeFromCodeCoverage]
        public DayOfWeek Day
        {
            get => _day;
            set => this.RaiseAndSetIfChanged(ref _day, value);
        }

        public bool IntervalOptionDidChange
        {
            get
            {
                // With no record, an empty interval or an unparsable one there is nothing to
                // compare against, and the answer is false rather than true.
                if (string.IsNullOrEmpty(_scheduleRecord?.Interval))
                    return false;

                if (!IntervalExpression.TryParse(_scheduleRecord.Interval, out var oldInterval))
                    return false;

                var oldIntervalOption = oldInterval.ToBackupItemInterval().Option;

                // Only Option is compared. A different Time or Day under the same option reads as
                // unchanged.
                return Option != oldIntervalOption;
            }
        }

        [ExcludeFromCodeCoverage]
        public BackupItemInterval()
        {
            _option = IntervalOption.Immediate;
            // Time defaults to now, so a daily or weekly trigger built without choosing a time
            // uses the current hour and minute.
            _time = DateTimeOffset.Now;
            _day = DayOfWeek.Sunday;
        }

        [ExcludeFromCodeCoverage]
        public BackupItemInterval(string interval)
        {
            // Only null throws. An empty or unparsable string falls back to the defaults inside
            // ParseInterval.
            if (interval == null) throw new ArgumentNullException(nameof(interval));
            
            ParseInterval(interval);
        }

        [ExcludeFromCodeCoverage]
        public BackupItemInterval(IScheduleRecord scheduleRecord)
        {
            if (scheduleRecord == null) throw new ArgumentNullException(nameof(scheduleRecord));
            
            SetContext(scheduleRecord);
        }
        
        public void SetContext(IScheduleRecord scheduleRecord)
        {
            if (scheduleRecord == null) throw new ArgumentNullException(nameof(scheduleRecord));
            
            _scheduleRecord = scheduleRecord;
            
            // An empty stored interval gets the defaults, but the record is still kept for later
            // comparison.
            if (string.IsNullOrEmpty(scheduleRecord.Interval))
            {
                SetDefaults();
                return;
            }
            
            ParseInterval(scheduleRecord.Interval);
        }
        
        private void ParseInterval(string interval)
        {
            if (!IntervalExpression.TryParse(interval, out var intervalExpression))
            {
                SetDefaults();
                return;
            }

            // The converted value's three fields are copied onto this instance through its
            // setters, so change notifications are raised here.
            var itemInterval = intervalExpression.ToBackupItemInterval();
            Option = itemInterval.Option;
            Time = itemInterval.Time;
            Day = itemInterval.Day;
        }
        
        [ExcludeFromCodeCoverage]
        private void SetDefaults()
        {
            Option = IntervalOption.Immediate;
            Time = DateTimeOffset.Now;
            Day = DayOfWeek.Sunday;
        }

        [ExcludeFromCodeCoverage]
        [CanBeNull]
        public IntervalExpression ConvertToIntervalExpression()
        {
            // Minute and hour triggers ignore Time and Day. OneDay uses Time, and OneWeek uses
            // Time and Day. For example, OneWeek with Time 07:30 and Day Monday becomes
            // CreateWeeklyTrigger(30, 7, Monday).
            switch (Option)
            {
                case IntervalOption.Immediate:
                    return IntervalOptionEnumExtensions.ImmediateIntervalExpression;
                case IntervalOption.FiveMinutes:
                    return IntervalExpression.CreateMinuteTrigger(0, 5);
                case IntervalOption.TenMinutes:
                    return IntervalExpression.CreateMinuteTrigger(0, 10);
                case IntervalOption.ThirtyMinutes:
                    return IntervalExpression.CreateMinuteTrigger(0, 30);
                case IntervalOption.OneHour:
                    return IntervalExpression.CreateHourTrigger(0, 1);
                case IntervalOption.ThreeHours:
                    return IntervalExpression.CreateHourTrigger(0, 3);
                case IntervalOption.SixHours:
                    return IntervalExpression.CreateHourTrigger(0, 6);
                case IntervalOption.OneDay:
                    return IntervalExpression.CreateDailyTrigger(Time.Minute, Time.Hour, 1);
                case IntervalOption.OneWeek:
                    return IntervalExpression.CreateWeeklyTrigger(Time.Minute, Time.Hour, Day);
                default:
                    // Any option value outside the listed cases throws instead of returning null.
                    throw new ArgumentOutOfRangeException($"Invalid Interval Option - {Option}");
            }
        }
    }
}
