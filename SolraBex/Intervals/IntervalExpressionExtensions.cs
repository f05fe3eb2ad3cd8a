/*
 * Turns an interval expression's textual minute, hour, day-of-month and day-of-week fields into a
 * backup schedule option and into concrete next run times. Every field is read through one regular
 * expression whose alternatives recognize a wildcard, an offset/increment pair, a min-max range
 * and a plain number. The first match in the string decides which group succeeds.
 * ToBackupItemInterval classifies the expression, and GetNextAfter switches on that
 * classification, so both must agree on which field shapes mean which option. GetNext works
 * separately, walking minute, hour and day of week in turn and moving a time forward field by
 * field.
 */
namespace Amazon.CloudDrive.Intervals
{
  using System;
  using System.Text.RegularExpressions;

  using Amazon.CloudDrive.Helpers;
  using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
  using Amazon.CloudDrive.UI.Helpers;

  public static class IntervalExpressionExtensions
  {
    private const char AnyValueChar = '*';

    private const char IncrementChar = '/';

    private const char RangeChar = '-';

    private const string AnyValueGroup = "anyValue";

    private const string IncrementGroup = "hasIncrement";

    private const string OffsetValueGroup = "offset";

    private const string IncrementValueGroup = "increment";

    private const string RangeGroup = "hasRange";

    private const string RangeMinGroup = "rangeMin";

    private const string RangeMaxGroup = "rangeMax";

    private const string SpecificValueGroup = "specific";

    /// <summary>
    /// Builds a new compiled pattern on every access. At each position the alternatives are tried
    /// left to right, so "5/10" counts as an increment and "3-7" as a range, never as a specific
    /// value. A string with no digit or star matches nothing, and every group then reports failure.
    /// </summary>
    private static Regex IntervalExpressionPartRegex
    {
      get
      {
        return new Regex(
          $@"(?<{AnyValueGroup}>[\{AnyValueChar}])|" +
          $@"(?<{IncrementGroup}>((?<{OffsetValueGroup}>[\d]+)\{IncrementChar}(?<{IncrementValueGroup}>[\d]+)))|" +
          $@"(?<{RangeGroup}>(?<{RangeMinGroup}>[\d]+)\{RangeChar}(?<{RangeMaxGroup}>[\d]+))|" +
          $@"(?<{SpecificValueGroup}>[\d]+)",
          RegexOptions.Compiled);
      }
    }

    /// <summary>
    /// The checks are ordered: a minute increment wins over everything, then an hour increment,
    /// then a daily pattern and finally a weekly one. For example, Minute "0/10" gives the minutely
    /// option for 10 whatever the other fields hold. An expression fitting none of these gets a
    /// default-constructed interval.
    /// </summary>
    public static BackupItemInterval ToBackupItemInterval(this IntervalExpression expression)
    {
      if (expression == null)
      {
        throw new ArgumentNullException(nameof(expression), "[NullGuard] expression is null.");
      }

      Match minuteExpressionPartMatch = IntervalExpressionPartRegex.Match(expression.Minute);
      Match hourExpressionPartMatch = IntervalExpressionPartRegex.Match(expression.Hour);

      if (TryGetIncrementValue(minuteExpressionPartMatch, out int incrementValue))
      {
        return new BackupItemInterval
        {
          Option = IntervalOptionEnumExtensions.MinutelyIncrementValueToIntervalOption(incrementValue)
        };
      }

      // Only reached when the minute field has no increment; hourOfDay receives the step after the
      // slash, not an hour of the day.
      if (TryGetIncrementValue(hourExpressionPartMatch, out int hourOfDay))
      {
        return new BackupItemInterval
        {
          Option = IntervalOptionEnumExtensions.HourlyIncrementValueToIntervalOption(hourOfDay)
        };
      }

      bool hasMinuteValue = TryGetSpecificValue(minuteExpressionPartMatch, out int minuteValue);
      bool hasHourValue = TryGetSpecificValue(hourExpressionPartMatch, out int hourValue);
      // A day-of-month increment of any offset and step, such as "1/1", together with a fixed hour
      // and minute means a daily run. Time is parsed from text such as "9:5" for 09:05.
      if (TryGetIncrementValue(expression.DayOfMonth, out _) && hasMinuteValue && hasHourValue)
      {
        return new BackupItemInterval
        {
          Option = IntervalOption.OneDay,
          Time = DateTimeOffset.Parse($"{hourValue}:{minuteValue}")
        };
      }

      // The number is cast straight to System.DayOfWeek, so 0 means Sunday and 6 Saturday.
      if (TryGetSpecificValue(expression.DayOfWeek, out int dayOfWeekValue) && hasHourValue && hasMinuteValue)
      {
        return new BackupItemInterval
        {
          Option = IntervalOption.OneWeek,
          Time = DateTimeOffset.Parse($"{hourValue}:{minuteValue}"),
          Day = (DayOfWeek)dayOfWeekValue
        };
      }

      return new BackupItemInterval();
    }

    /// <summary>
    /// Throws on null; otherwise true only when the field is an offset/increment pair, and it
    /// yields the increment while ignoring the offset.
    /// </summary>
    public static bool TryGetIncrementValue(
      string expressionPart,
      out int incrementValue)
    {
      if (expressionPart == null)
      {
        throw new ArgumentNullException(nameof(expressionPart), "[NullGuard] expressionPart is null.");
      }

      incrementValue = 0;
      Match expressionMatch = IntervalExpressionPartRegex.Match(expressionPart);
      return TryGetIncrementValue(expressionMatch, out incrementValue);
    }

    /// <summary>
    /// Throws on null; otherwise true only when the first match in the field is a plain number.
    /// </summary>
    public static bool TryGetSpecificValue(
      string expressionPart,
      out int specificValue)
    {
      if (expressionPart == null)
      {
        throw new ArgumentNullException(nameof(expressionPart), "[NullGuard] expressionPart is null.");
      }

      specificValue = 0;
      Match expressionMatch = IntervalExpressionPartRegex.Match(expressionPart);
      return TryGetSpecificValue(expressionMatch, out specificValue);
    }

    /// <summary>
    /// Computes the next run relative to afterTime, using the option chosen by
    /// ToBackupItemInterval. baseTime matters only for the increment options, where it fixes the
    /// alignment of runs. If the field that decided the option cannot be read again, afterTime is
    /// returned unchanged.
    /// </summary>
    public static DateTimeOffset GetNextAfter(
      this IntervalExpression expression, 
      DateTimeOffset baseTime,
      DateTimeOffset afterTime)
    {
      if (expression == null)
      {
        throw new ArgumentNullException(nameof(expression), "[NullGuard] expression is null.");
      }

      IntervalOption intervalOption = expression.ToBackupItemInterval().Option;

      switch (intervalOption)
      {
        case IntervalOption.Immediate:
          {
            return afterTime;
          }

        case IntervalOption.FiveMinutes:
        case IntervalOption.TenMinutes:
        case IntervalOption.ThirtyMinutes:
          {
            if (!TryGetIncrementValue(expression.Minute, out int incrementValue))
            {
              return afterTime;
            }

            TimeSpan incrementValueSpan = TimeSpan.FromMinutes(incrementValue);

            return GetNextAfter(baseTime, afterTime, incrementValueSpan);
          }

        case IntervalOption.OneHour:
        case IntervalOption.ThreeHours:
        case IntervalOption.SixHours:
          {
            if (!TryGetIncrementValue(expression.Hour, out int incrementValue))
            {
              return afterTime;
            }

            // Hour increments are converted to minutes, so "0/3" gives a 180-minute interval.
            TimeSpan incrementValueSpan = TimeSpan.FromMinutes(incrementValue * 60);

            return GetNextAfter(baseTime, afterTime, incrementValueSpan);
          }

        case IntervalOption.OneDay:
          {
            if (!TryGetSpecificValue(expression.Hour, out int hourValue) ||
                !TryGetSpecificValue(expression.Minute, out int minuteValue))
            {
              return afterTime;
            }

            // This is afterTime's date at the scheduled hour and minute, in afterTime's offset. An
            // hour above 23 or a minute above 59 makes the constructor throw.
            var timeOfTheDay = new DateTimeOffset(
              afterTime.Year,
              afterTime.Month,
              afterTime.Day,
              hourValue,
              minuteValue,
              0,
              afterTime.Offset);

            // With a schedule of 09:30 and afterTime 14:00, 09:30 has already passed, so the
            // result is 09:30 on the next day. An exact match is returned as it is.
            if (timeOfTheDay < afterTime)
            {
              return timeOfTheDay.AddDays(1);
            }

            return timeOfTheDay;
          }

        case IntervalOption.OneWeek:
          {
            if (!TryGetSpecificValue(expression.Hour, out int hourValue) ||
                !TryGetSpecificValue(expression.Minute, out int minuteValue) ||
                !TryGetSpecificValue(expression.DayOfWeek, out int dayOfWeekValue))
            {
              return afterTime;
            }

            // The day shift can be negative. For afterTime on Wednesday (3) and a target of Monday
            // (1), it moves back 2 days, and the check below then adds a week to land on the
            // following Monday.
            DateTimeOffset timeOfTheWeek = new DateTimeOffset(
              afterTime.Year,
              afterTime.Month,
              afterTime.Day,
              hourValue,
              minuteValue,
              0,
              afterTime.Offset) + TimeSpan.FromDays(dayOfWeekValue - (int)afterTime.DayOfWeek);

            if (timeOfTheWeek < afterTime)
            {
              return timeOfTheWeek.AddDays(7);
            }

            return timeOfTheWeek;
          }

        default:
          throw new ArgumentOutOfRangeException($"Unknown {nameof(intervalOption)} '{intervalOption}'");
      }
    }

    /// <summary>
    /// Keeps baseTime's offset inside its interval. With a 10-minute interval and baseTime 12:03,
    /// the offset is 3 minutes, so afterTime 12:14 less the offset is ceiled to 12:20 and gives 12:23.
    /// </summary>
    private static DateTimeOffset GetNextAfter(
      DateTimeOffset baseTime,
      DateTimeOffset afterTime,
      TimeSpan interval)
    {
      var baseTimeTruncated = baseTime.Floor(interval);
      TimeSpan timeOfTheInterval = baseTime - baseTimeTruncated;

      var afterTimeCeiled = (afterTime - timeOfTheInterval).Ceil(interval);

      return afterTimeCeiled + timeOfTheInterval;
    }

    /// <summary>
    /// Adjusts baseTime one field at a time: minute, then hour, then day of week. Each step reads
    /// the time produced by the step before it. A step that moves backwards is repaired by adding
    /// one unit of the next larger field. For example, baseTime 10:45 with Minute "30" first gives
    /// 10:30, which is before baseTime, so it becomes 11:30.
    /// </summary>
    public static DateTimeOffset GetNext(
      this IntervalExpression expression,
      DateTimeOffset baseTime)
    {
      if (expression == null)
      {
        throw new ArgumentNullException(nameof(expression), "[NullGuard] expression is null.");
      }

      var nextTime = baseTime;

      nextTime = GetNext(
        nextTime,
        expression.Minute,
        nextTime.Minute,
        nextTime.AddMinutes);

      if (nextTime < baseTime)
      {
        nextTime = nextTime.AddHours(1);
      }

      nextTime = GetNext(
        nextTime,
        expression.Hour,
        nextTime.Hour,
        nextTime.AddHours);

      // The comparison is against baseTime, not the minute result. Hour "9" applied to 11:30 gives
      // 09:30, which then moves to the next day.
      if (nextTime < baseTime)
      {
        nextTime = nextTime.AddDays(1);
      }

      nextTime = GetNext(
        nextTime,
        expression.DayOfWeek,
        (int)nextTime.DayOfWeek,
        nextTime.AddDays);

      // A day of the week earlier in the week than baseTime wraps to the following week.
      if (nextTime < baseTime)
      {
        nextTime = nextTime.AddDays(7);
      }

      return nextTime;
    }

    /// <summary>
    /// Returns next moved by a delta in the units of timeFunction. timeFunction is bound to the
    /// caller's current time, so the delta applies to that time. Wildcards, text that doesn't
    /// match, and numbers too large for int all leave next unchanged.
    /// </summary>
    private static DateTimeOffset GetNext(
      DateTimeOffset next,
      string expressionToParse,
      int baseTimeValue,
      Func<double, DateTimeOffset> timeFunction)
    {
      Match valueMatch = IntervalExpressionPartRegex.Match(expressionToParse);

      if (!valueMatch.Groups[AnyValueGroup].Success)
      {
        if (valueMatch.Groups[IncrementGroup].Success)
        {
          if (int.TryParse(valueMatch.Groups[OffsetValueGroup].Value, out int offsetValue) &&
              int.TryParse(valueMatch.Groups[IncrementValueGroup].Value, out int incrementValue))
          {
            // Before the offset it jumps to the offset; otherwise it adds one full increment from
            // the current value, so "0/15" at minute 7 gives minute 22.
            next = timeFunction(baseTimeValue < offsetValue ? offsetValue - baseTimeValue : incrementValue);
          }
        }
        else if (valueMatch.Groups[RangeGroup].Success)
        {
          if (int.TryParse(valueMatch.Groups[RangeMinGroup].Value, out int minRangeValue) &&
              int.TryParse(valueMatch.Groups[RangeMaxGroup].Value, out int maxRangeValue))
          {
            // Outside min to max-1 it moves to min, going backwards when the value is above the
            // range; inside the range it steps by one. For "9-17", hour 20 gives a delta of -11,
            // while hour 12 gives 13.
            next = timeFunction(baseTimeValue < minRangeValue || baseTimeValue >= maxRangeValue ? minRangeValue - baseTimeValue : 1);
          }
        }
        else
        {
          if (valueMatch.Groups[SpecificValueGroup].Success &&
              int.TryParse(valueMatch.Groups[SpecificValueGroup].Value, out int specificValue))
          {
            // The delta may be negative; the caller adds the larger unit when the result falls
            // before its base time.
            next = timeFunction(specificValue - baseTimeValue);
          }
        }
      }

      return next;
    }

    /// <summary>
    /// The offset is ignored and only the step after the slash is returned, so "5/30" yields 30.
    /// </summary>
    private static bool TryGetIncrementValue(
      Match expressionMatch,
      out int incrementValue)
    {
      incrementValue = 0;

      return expressionMatch.Groups[IncrementGroup].Success &&
             int.TryParse(expressionMatch.Groups[IncrementValueGroup].Value, out incrementValue);
    }

    /// <summary>
    /// Yields false for "*", "1-5" and "0/10", because those match other groups first.
    /// </summary>
    private static bool TryGetSpecificValue(
      Match expressionMatch,
      out int specificValue)
    {
      specificValue = 0;

      return expressionMatch.Groups[SpecificValueGroup].Success &&
             int.TryParse(expressionMatch.Groups[SpecificValueGroup].Value, out specificValue);
    }
  }
}
