using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    ///     Delays the task helper.
    /// </summary>
    public static class TaskDelayHelper
    {
        /// <summary>
        /// This delegate can be replaced, so callers can substitute their own delay, for example in
        /// tests.
        /// </summary>
        public static Func<TimeSpan, Task> Delay = t => Task.Delay(t);
    }
}
