using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Extension method library for ChangeIndicator enum
    /// </summary>
    public static class ChangeIndicatorExtensions
    {
        /// <summary>
        /// Returns a list of all flags that are set in this ChangeIndicator
        /// </summary>
        /// <param name="change">The value to analyze</param>
        /// <returns>The flag values</returns>
        public static IEnumerable<ChangeIndicator> SetFlagsToList(this ChangeIndicator change)
        {
            // None is excluded, because HasFlag(None) is true for every value. Combined members
            // also appear whenever all their bits are set.
            return AllFlags.Where(e => e != ChangeIndicator.None && change.HasFlag(e))
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.ChangeIndicator> Amazon.CloudDrive.Services.ChangeIndicatorExtensions::SetFlagsToList(Amazon.CloudDrive.Services.ChangeIndicator)' is null.");
        }

        public static bool IsChangeIndicatorNone(this ChangeIndicator change)
        {
            return change == ChangeIndicator.None;
        }

        /// <summary>
        /// Read once from the enum and evaluated lazily on each call.
        /// </summary>
        private static readonly IEnumerable<ChangeIndicator> AllFlags = Enum.GetValues(typeof(ChangeIndicator)).Cast<ChangeIndicator>();
    }
}
