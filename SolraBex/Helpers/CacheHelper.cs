using System;

using Amazon.CloudDrive.Services;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Cache helper operations.
    /// </summary>
    public static class CacheHelper
    {
        /// <summary>
        /// Cache a function value for a specified time.
        /// </summary>
        /// <param name="func">the function to cache.</param>
        /// <param name="expires">the amount of time to cache for.</param>
        /// <typeparam name="T">the return value of the function to cache.</typeparam>
        /// <returns>the cached function result.</returns>
        [NotNull, Pure]
        public static Func<T> CacheValue<T>( [NotNull] Func<T> func, TimeSpan expires )
        {
            if ( func == null )
            {
                throw new ArgumentNullException( nameof( func ), @"[NullGuard] func is null." );
            }

            // MinValue makes the first call always compute, since MinValue plus any non-negative
            // expiry is in the past.
            var lastRefreshed = DateTimeOffset.MinValue;
            T? value = default;
            var valueLock = new object();
            return () => {
                // Unlocked fast path while the value is fresh; a zero or negative expiry means
                // every call recomputes.
                if ( lastRefreshed + expires > DateTimeOffset.Now )
                {
                    return value!;
                }
                lock ( valueLock )
                {
                    // Checked again under the lock so threads that queued while another refreshed
                    // reuse its result instead of calling func again.
                    if ( lastRefreshed + expires > DateTimeOffset.Now )
                    {
                        return value!;
                    }
                    // If func throws, lastRefreshed is not updated and the exception propagates,
                    // so the next call retries.
                    value = func();
                    // The expiry starts after func returns, so a slow func does not shorten the
                    // cache time: with a 5 second expiry, the value stays fresh for 5 seconds
                    // after the call ends.
                    lastRefreshed = DateTimeOffset.Now;
                    return value!;
                }
            };
        }
    }
}
