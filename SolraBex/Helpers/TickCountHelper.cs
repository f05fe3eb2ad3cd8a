/*
 * Replaceable delegate returning Environment.TickCount milliseconds; assigning it changes the
 * clock for every reader.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public static class TickCountHelper
    {
        public static Func<long> TickCount = () => Environment.TickCount;
    }
}
