/*
 * Subscribes a callback to TickTockTimer ticks, filtered either by a caller-supplied predicate or
 * by a minimum interval since the last run. Each subscription keeps its own last-run time and busy
 * flag in captured locals, and disposing the returned IDisposable ends that subscription.
 */
using System;

namespace Amazon.CloudDrive
{
    public static class TickTockTimerExtensions
    {
        public static IDisposable TickWhen(this TickTockTimer timer, TickWhen when, Action<DateTimeOffset> onNext, Action<Exception> onError = null, DateTimeOffset? lastRan = null)
        {
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (when == null) throw new ArgumentNullException(nameof(when));
            if (onNext == null) throw new ArgumentNullException(nameof(onNext));
            // Set while onNext runs, so ticks that arrive during a long callback are dropped
            // rather than queued.
            var locked = false;
            // Starting from MinValue makes the first tick pass any interval check.
            var lastRan2 = lastRan ?? DateTimeOffset.MinValue;
            if (onError == null)
            {
                onError = (e) =>
                {
                    // The default handler logs the exception as a timer crash so that it does not
                    // propagate into the Subject.
                    App.WriteCrashLog(HealthMetrics.Crash.Timer, e);
                };
            }
            return timer.Tick.Subscribe(tick =>
            {
                if (locked)
                {
                    return;
                }
                if (!when(tick, lastRan2))
                {
                    return;
                }
                // The last-run time is set before onNext, so intervals count from the start of a
                // run, and a failed run still counts as a run.
                lastRan2 = DateTimeOffset.Now;

                try
                {
                    locked = true;
                    onNext(tick);
                }
                catch (Exception ex)
                {
                    onError(ex);
                }
                finally
                {
                    locked = false;
                }
            });
        }

        public static IDisposable TickEvery(this TickTockTimer timer, Func<TimeSpan> time, Action<DateTimeOffset> onNext, Action<Exception> onError = null, DateTimeOffset? lastRefreshed = null)
        {
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (time == null) throw new ArgumentNullException(nameof(time));
            if (onNext == null) throw new ArgumentNullException(nameof(onNext));
            var locked = false;
            var lastRefreshed2 = lastRefreshed ?? DateTimeOffset.MinValue;
            if (onError == null)
            {
                onError = (e) =>
                {
                    App.WriteCrashLog(HealthMetrics.Crash.Timer, e);
                };
            }
            return timer.Tick.Subscribe(tick =>
            {
                if (locked)
                {
                    return;
                }
                // time() is read on every tick, so the interval can change between ticks. For
                // example, with a 10-second interval and a last refresh at 12:00:00, the tick at
                // 12:00:09 is skipped and the tick at 12:00:12 runs.
                if (tick <= lastRefreshed2 + time())
                {
                    return;
                }
                lastRefreshed2 = DateTimeOffset.Now;

                try
                {
                    locked = true;
                    onNext(tick);
                }
                catch (Exception ex)
                {
                    onError(ex);
                }
                finally
                {
                    locked = false;
                }
            });
        }
    }
}
