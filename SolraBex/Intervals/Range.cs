/*
 * Holds an inclusive interval over comparable values, and its constructor rejects a Start greater
 * than End.
 */
namespace Amazon.CloudDrive.Intervals
{
  using System;

  /// <summary>Range type.</summary>
  /// <typeparam name="T">Inner range type, it has to be comparable</typeparam>
  public class Range<T>
    where T : IComparable<T>
  {
    /// <summary>
    /// The setters do not re-check the Start-before-End rule that the constructor enforces.
    /// </summary>
    public T Start { get; set; }

    public T End { get; set; }

    public Range(T start, T end)
    {
      if (start.CompareTo(end) > 0)
      {
        throw new ArgumentException($"Invalid Range: Start[{start}] of a range cannot be greater than End[{end}]");
      }

      Start = start;
      End = end;
    }

    /// <summary>
    /// Both bounds count, so a range of 1 to 5 contains 1 and 5 but not 6.
    /// </summary>
    public bool IsWithinRange(T value)
    {
      return value.CompareTo(Start) >= 0 && !(value.CompareTo(End) > 0);
    }
  }
}
