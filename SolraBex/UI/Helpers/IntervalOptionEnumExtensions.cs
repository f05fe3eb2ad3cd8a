/*
 * Translates schedule interval options in both directions: each option to its localized display
 * string, a display string back to its option, and minute or hour increment numbers to options.
 * Three static dictionaries are built once when the class is initialized. LocalizedNameToEnum
 * skips them and compares against the resource strings directly on each call. Nothing falls back
 * to a default: dictionary lookups throw KeyNotFoundException for an unlisted key, and an
 * unmatched name throws ArgumentOutOfRangeException. OneDay, OneWeek and Immediate have display
 * names but no increment mapping.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class IntervalOptionEnumExtensions
    {
        /// <summary>
        /// Holds the resource string values read when the class is first initialized, one per
        /// listed option; an option not listed here makes ToLocalizedName throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<IntervalOption, string> IntervalOptionsToLocalizedNameMap =
            new Dictionary<IntervalOption, string>
            {
                { IntervalOption.FiveMinutes, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes },
                { IntervalOption.TenMinutes, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes },
                { IntervalOption.ThirtyMinutes, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes },
                { IntervalOption.OneHour, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour },
                { IntervalOption.ThreeHours, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour },
                { IntervalOption.SixHours, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour },
                { IntervalOption.OneDay, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day },
                { IntervalOption.OneWeek, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week },
                { IntervalOption.Immediate, Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous }
            };

        /// <summary>
        /// Only 5, 10 and 30 are keys; for example 30 gives ThirtyMinutes, while 15 throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, IntervalOption> MinuteIncrementValueToIntervalOptionMap = new Dictionary<int, IntervalOption> {
            { 5, IntervalOption.FiveMinutes },
            { 10, IntervalOption.TenMinutes },
            { 30, IntervalOption.ThirtyMinutes }
        };

        /// <summary>
        /// Only 1, 3 and 6 are keys; 3 gives ThreeHours, while 2 or 24 throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, IntervalOption> HourIncrementValueToIntervalOptionMap =
            new Dictionary<int, IntervalOption>
            {
                { 1, IntervalOption.OneHour },
                { 3, IntervalOption.ThreeHours },
                { 6, IntervalOption.SixHours }
            };

        /// <summary>
        /// One shared expression, created once at type initialization and returned on every read.
        /// </summary>
        public static IntervalExpression ImmediateIntervalExpression { get; } = IntervalExpression.CreateSecondsTrigger(0, 0);

        public static IntervalOption MinutelyIncrementValueToIntervalOption(int minuteValue)
        {
            return MinuteIncrementValueToIntervalOptionMap[minuteValue];
        }

        public static IntervalOption HourlyIncrementValueToIntervalOption(int hourValue)
        {
            return HourIncrementValueToIntervalOptionMap[hourValue];
        }

        public static string ToLocalizedName(this IntervalOption option)
        {
            // The indexer throws for an unlisted option; the null check covers only a listed
            // option whose stored resource value is null.
            return IntervalOptionsToLocalizedNameMap[option] ?? throw new InvalidOperationException("Localized name is null.");
        }

        public static IntervalOption LocalizedNameToEnum(string val)
        {
            // Null input is rejected here rather than being compared against the resource strings
            // below.
            if (val == null)
            {
                throw new ArgumentNullException(nameof(val));
            }

            // Checks run in this order and the first equal string wins, so if two resources had
            // identical text the earlier option would be returned; string equality here is ordinal
            // and case-sensitive.
            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes)
            {
                return IntervalOption.FiveMinutes;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes)
            {
                return IntervalOption.TenMinutes;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes)
            {
                return IntervalOption.ThirtyMinutes;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour)
            {
                return IntervalOption.OneHour;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour)
            {
                return IntervalOption.ThreeHours;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour)
            {
                return IntervalOption.SixHours;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day)
            {
                return IntervalOption.OneDay;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week)
            {
                return IntervalOption.OneWeek;
            }

            if (val == Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous)
            {
                return IntervalOption.Immediate;
            }

            // The unmatched text is passed as the exception's parameter name, the only string this
            // constructor overload takes.
            throw new ArgumentOutOfRangeException(val);
        }
    }
}
