/*
 * Gives a retry backoff that ignores the retry count and returns whatever the injected delegate
 * yields, invoking it again on every call, so the delay may differ between calls.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public class FixedDelayBackoffStrategy : IBackoffStrategy
    {
        private readonly Func<TimeSpan> _fixedBackoff;

        public FixedDelayBackoffStrategy(Func<TimeSpan> fixedBackoff)
        {
            if (fixedBackoff == null) throw new ArgumentNullException(nameof(fixedBackoff));
            _fixedBackoff = fixedBackoff;
        }

        public TimeSpan GetBackOff(int currentRetryCount)
        {
            return _fixedBackoff.Invoke();
        }
    }
}
