/*
 * Extension helpers for time values: Unix millisecond conversion, rounding and comparison to the
 * second, localized relative-time text, a delayed action runner, and day and range checks. Both
 * short-string methods use the same thresholds, from a year down to seconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Helpers
{
	public static class DateTimeExtensions
	{
		public static long ToUnixTime(this DateTimeOffset dt)
		{
			var unixtime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);
			// Returns milliseconds, not seconds, since the Unix epoch, rounded by Convert.ToInt64
			// to the nearest whole number; earlier instants give negative values.
			return Convert.ToInt64((dt - unixtime).TotalMilliseconds);
		}

		public static bool EqualToSeconds(this DateTimeOffset dt1, DateTimeOffset dt2)
		{
			// Both values are truncated to whole seconds before subtracting, so 10.1s and 10.9s
			// compare equal while 10.9s and 11.0s do not.
			return Math.Abs((dt1.Floor(TimeSpan.FromSeconds(1)) - dt2.Floor(TimeSpan.FromSeconds(1))).TotalSeconds) < Double.Epsilon;
		}

		public static string ToAgoShortString(this DateTimeOffset dt)
		{
			// A delta of 3 hours 20 minutes has Days 0 and Hours 3, so the many-hours text gets 3;
			// a future dt gives negative parts and ends in the one-second text.
			var delta = TimestampHelper.UtcNow() - dt;

			if (delta.Days >= 365) return dt.ToString("MMM d yyyy");
			if (delta.Days > 7) return dt.ToString("MMM d");
			if (delta.Days == 1) return Resources.Strings.clouddrive_desktop_datetimeago_oneday;
			if (delta.Days > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeago_manydays, delta.Days);
			if (delta.Hours == 1) return Resources.Strings.clouddrive_desktop_datetimeago_onehour;
			if (delta.Hours > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeago_manyhours, delta.Hours);
			if (delta.Minutes == 1) return Resources.Strings.clouddrive_desktop_datetimeago_onemin;
			if (delta.Minutes > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeago_manymins, delta.Minutes);
			if (delta.Seconds == 1) return Resources.Strings.clouddrive_desktop_datetimeago_onesec;
			if (delta.Seconds > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeago_manysecs, delta.Seconds);
			return Resources.Strings.clouddrive_desktop_datetimeago_onesec;
		}

		public static string ToRemainingShortString(this TimeSpan delta)
		{
			var remainingTime = TimestampHelper.UtcNow() + delta;
			if (delta.Days >= 365) return remainingTime.ToString("MMM d yyyy");
			if (delta.Days > 7) return remainingTime.ToString("MMM d");
			if (delta.Days == 1) return Resources.Strings.clouddrive_desktop_datetimeleft_oneday;
			if (delta.Days > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeleft_manydays, delta.Days);

			if (delta.Hours == 1) return Resources.Strings.clouddrive_desktop_datetimeleft_onehour;
			if (delta.Hours > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeleft_manyhours, delta.Hours);

			if (delta.Minutes == 1) return Resources.Strings.clouddrive_desktop_datetimeleft_onemin;
			if (delta.Minutes > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeleft_manymins, delta.Minutes);

			if (delta.Seconds == 1) return Resources.Strings.clouddrive_desktop_datetimeleft_onesec;
			if (delta.Seconds > 0) return string.Format(Resources.Strings.clouddrive_desktop_datetimeleft_manysecs, delta.Seconds);
			return Resources.Strings.clouddrive_desktop_datetimeleft_onesec;
		}

		/// <summary>
		/// Subtracts the tick remainder: with a one-second interval, 5.7s becomes 5.0s. A zero
		/// interval throws DivideByZeroException.
		/// </summary>
		public static DateTimeOffset Floor(this DateTimeOffset dateTimeOffset, TimeSpan interval) =>
			dateTimeOffset.AddTicks(-(dateTimeOffset.Ticks % interval.Ticks));

		/// <summary>
		/// Always adds a full step to the floored value, so a value already on a boundary moves up
		/// a whole interval: 5.0s becomes 6.0s.
		/// </summary>
		public static DateTimeOffset Ceil(this DateTimeOffset dateTimeOffset, TimeSpan interval) =>
			dateTimeOffset.AddTicks(interval.Ticks - (dateTimeOffset.Ticks % interval.Ticks));

		public static async Task DelayedRun(this DateTimeOffset elapsedTime, Action action, CancellationToken token)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			try
			{
				var timeToWait = elapsedTime - DateTimeOffset.Now;
				if (timeToWait.TotalMilliseconds > 0)
				{
					await Task.Delay(timeToWait, token).ConfigureAwait(false);
				}
			}
			finally
			{
				// Because this runs in finally, the action also runs when the delay fails for a
				// reason other than cancellation, and that exception then propagates; a cancelled
				// token skips the action.
				if (!token.IsCancellationRequested)
				{
					action();
				}
			}
		}


		public static bool IsSameDay(this DateTimeOffset left, DateTimeOffset right)
		{
			// Compares calendar parts in each value's own offset, so the same instant at two
			// offsets can fall on different days.
			return left.Day == right.Day && left.Month == right.Month && left.Year == right.Year;
		}

		public static bool IsWithinRange(this DateTimeOffset left, Intervals.Range<DateTimeOffset> range)
		{
			if (range == null) throw new ArgumentNullException(nameof(range));
			return range.IsWithinRange(left);
		}
	}
}
