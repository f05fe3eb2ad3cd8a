/*
 * Replaceable delegate returning the current UTC time; assigning it changes the clock for every
 * caller.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public static class TimestampHelper
    {
        public static Func<DateTimeOffset> UtcNow = () => DateTimeOffset.UtcNow;
    }
}
