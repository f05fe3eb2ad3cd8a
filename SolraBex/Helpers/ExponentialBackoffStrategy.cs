/*
 * Computes a retry delay that stays at zero up to a retry threshold and then grows as a power of
 * the retries past it, capped by a maximum. Each setting is a delegate that is read on every
 * GetBackOff call, so a changed source value applies to the next delay.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public class ExponentialBackoffStrategy : IBackoffStrategy
    {
        private readonly Func<double> _factor;
        private readonly Func<TimeSpan> _maxBackoff;
        private readonly Func<TimeSpan> _minBackoff;

        private readonly Func<int> _minRetries;

        public ExponentialBackoffStrategy(Func<int> minRetries, Func<double> factor, Func<TimeSpan> minBackoff,
            Func<TimeSpan> maxBackoff)
        {
            if (minRetries == null)
            {
                throw new ArgumentNullException(nameof(minRetries));
            }

            if (factor == null)
            {
                throw new ArgumentNullException(nameof(factor));
            }

            if (minBackoff == null)
            {
                throw new ArgumentNullException(nameof(minBackoff));
            }

            if (maxBackoff == null)
            {
                throw new ArgumentNullException(nameof(maxBackoff));
            }

            _minRetries = minRetries;
            _factor = factor;
            _minBackoff = minBackoff;
            _maxBackoff = maxBackoff;
        }

        public TimeSpan GetBackOff(int currentRetryCount)
        {
            // The base is the number of retries past minRetries, clamped at zero. For example,
            // with minRetries 2, factor 2 and minBackoff 1s, retry 5 gives 3^2 × 1 = 9 seconds,
            // and retry 2 gives 0.
            double pow = Math.Pow(Math.Max(currentRetryCount - _minRetries(), 0),
                _factor()) * _minBackoff().TotalSeconds;
            // With maxBackoff 30s, retry 10 would give 64 seconds, which is trimmed to 30.
            double seconds = Math.Min(pow, _maxBackoff().TotalSeconds);
            return TimeSpan.FromSeconds(seconds);
        }
    }
}
