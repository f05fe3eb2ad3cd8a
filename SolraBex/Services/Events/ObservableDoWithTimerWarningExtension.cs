/*
 * Runs an action on each item of an observable and reports items whose action took longer than a
 * threshold.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System;
    using System.Diagnostics;
    using System.Reactive.Linq;
    using JetBrains.Annotations;

    public static class ObservableDoWithTimerWarningExtension
    {
        public static IObservable<T> DoWithTimerWarning<T>(
            this IObservable<T> observable,
            [NotNull] Action<T> action,
            [NotNull] int maxMilliseconds,
            [NotNull] Action<T,long> warningAction)
        {
            // The three Do steps share one stopwatch: the first restarts it for each item, then
            // the action runs, then the third reads the elapsed time.
            Stopwatch timer = null;
            return observable
                .Do(_ =>
                {
                    timer = Stopwatch.StartNew();
                })
                .Do(action)
                .Do(e =>
                    {
                        // For maxMilliseconds 500 and an action taking 620 ms, warningAction gets
                        // the item and about 620; exactly 500 does not warn.
                        if (timer.ElapsedMilliseconds > maxMilliseconds)
                        {
                            warningAction(e, timer.ElapsedMilliseconds);
                        }
                    }
                );
        }
    }
}
