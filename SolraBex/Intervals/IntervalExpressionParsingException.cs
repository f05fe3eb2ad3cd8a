/*
 * Carries a parsing message for interval expressions; a null message is rejected with
 * ArgumentNullException once the base constructor has run.
 */
namespace Amazon.CloudDrive.Intervals
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  [ExcludeFromCodeCoverage]
  public class IntervalExpressionParsingException : Exception
  {
    public IntervalExpressionParsingException(string message) : base(message)
    {
      if (message == null)
      {
        throw new ArgumentNullException(nameof(message));
      }
    }
  }
}
