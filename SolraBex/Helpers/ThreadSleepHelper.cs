/*
 * Exposes blocking sleep as a public, reassignable delegate that defaults to Thread.Sleep.
 */
using System;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    ///     Thread sleep helpers.
    /// </summary>
    public static class ThreadSleepHelper
    {
        public static Action<TimeSpan> Sleep = delegate(TimeSpan timeout) { Thread.Sleep(timeout); };
    }
}
