/*
 * Marks an enum or an enum field with a window length in seconds, stored as given without
 * validation.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum)]
    public class WindowedMetricAttribute : Attribute
    {
        public int WindowSeconds { get; }

        public WindowedMetricAttribute(int windowSeconds)
        {
            WindowSeconds = windowSeconds;
        }
    }
}
