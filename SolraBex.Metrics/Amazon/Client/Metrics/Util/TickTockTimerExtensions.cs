/*
 * Extension methods that subscribe a callback to the timer's ticks and run it only when a
 * condition is met: TickWhen asks a caller's predicate, given the tick and the last run, while
 * TickEvery waits until an interval has passed since the last run.
 */
using System;

namespace Amazon.Client.Metrics.Util {
    internal static class TickTockTimerExtensions {
        public static IDisposable TickWhen(this TickTockTimer timer, TickWhen when, Action<DateTimeOffset> onNext, Action<Exception>? onError = null, DateTimeOffset? lastRan = null) {
            // A per-subscription flag captured by the closure; ticks that arrive while onNext is
            // still running are dropped.
            var locked = false;

            lastRan = lastRan ?? DateTimeOffset.MinValue;
            onError ??= (Exception e) => { };

            return timer.Tick.Subscribe(tick => {
                if (locked) {
                    return;
                }

                if (!when(tick, lastRan.Value)) {
                    return;
                }

                // Updated before onNext runs, so a run that throws still counts as the last run.
                lastRan = DateTimeOffset.Now;

                try {
                    locked = true;
                    onNext(tick);
                }
                catch (Exception e) {
                    onError(e);
                }
                finally {
                    locked = false;
                }
            });
        }

        public static IDisposable TickEvery(this TickTockTimer timer, Func<TimeSpan> time,
            Action<DateTimeOffset> onNext, Action<Exception>? onError = null, DateTimeOffset? lastRefreshed = null) {
            var locked = false;

            lastRefreshed = lastRefreshed ?? DateTimeOffset.MinValue;
            onError ??= (Exception e) => { };

            return timer.Tick.Subscribe(tick => {
                if (locked) {
                    return;
                }

                // The interval is re-read on every tick. For example, with 60 s and a last run at
                // 12:00:00, a tick at 12:00:58 is skipped and one at 12:01:01 runs. With the
                // MinValue default, the first tick runs.
                if (tick <= (lastRefreshed + time())) {
                    return;
                }

                lastRefreshed = DateTimeOffset.Now;

                try {
                    locked = true;
                    onNext(tick);
                }
                catch (Exception e) {
                    onError(e);
                }
                finally {
                    locked = false;
                }
            });
        }
    }
}
