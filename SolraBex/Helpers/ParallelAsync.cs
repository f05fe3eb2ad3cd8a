/*
 * Runs an async body over items drawn concurrently from a source, reporting unhandled exceptions
 * to a callback and returning a record for each completed task. ParallelAsyncOptions supplies the
 * scheduler, the cancellation token and the concurrency limit, and ParallelAsync.ForEach hands
 * these to ParallelAsyncEnumerator. A plain IEnumerable is first wrapped in
 * ParallelEnumeratorWrapper so that concurrent workers can pull items one at a time under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// By default the options use the default scheduler and no cancellation, with -1 as the
    /// parallelism, which EffectiveMaxDegreeOfParallelism treats as having no limit of its own.
    /// EnumeratorSleep defaults to one second.
    /// </summary>
    public class ParallelAsyncOptions
    {

        public ParallelAsyncOptions()
        {
            TaskScheduler = TaskScheduler.Default;
            MaxDegreeOfParallelism = () => -1;
            CancellationToken = CancellationToken.None;
            EnumeratorSleep = TimeSpan.FromSeconds(1);
        }

        public TaskScheduler TaskScheduler { get; set; }
        public CancellationToken CancellationToken { get; set; }
        
        public TimeSpan           EnumeratorSleep       { get; set; }

        /// <summary>
        /// Gets or sets a function to return the maximum degree of parallelism.
        /// </summary>
        public Func<int> MaxDegreeOfParallelism { get; set; }

        public TaskScheduler EffectiveTaskScheduler => TaskScheduler ?? TaskScheduler.Current;

        /// <summary>
        /// MaxDegreeOfParallelism is a function called on every read, so the limit can change while
        /// a loop runs. Only a scheduler with a finite positive MaximumConcurrencyLevel caps the
        /// result. For example, a requested -1 on a level-4 scheduler gives 4, and a requested 8
        /// gives min(4, 8) = 4. On a scheduler whose level is Int32.MaxValue, the requested value
        /// is returned unchanged.
        /// </summary>
        public int EffectiveMaxDegreeOfParallelism
        {
            get
            {
                var maxDegreeOfParallelism = MaxDegreeOfParallelism();
                var effectiveMaxDegreeOfTaskScheduler = EffectiveTaskScheduler.MaximumConcurrencyLevel;

                if (effectiveMaxDegreeOfTaskScheduler > 0 && effectiveMaxDegreeOfTaskScheduler != Int32.MaxValue)
                    maxDegreeOfParallelism = maxDegreeOfParallelism == -1
                        ? effectiveMaxDegreeOfTaskScheduler
                        : Math.Min(effectiveMaxDegreeOfTaskScheduler, maxDegreeOfParallelism);

                return maxDegreeOfParallelism;
            }
        }
    }

    /// <summary>
    /// Describes a finished body invocation: its Id, when it finished, and whether it was canceled
    /// or faulted.
    /// </summary>
    public class ParallelAsyncTaskCompleted
    {
        public long Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public bool Canceled { get; set; }

        public bool Faulted { get; set; }
    }

    public static class ParallelAsync
    {
        /// <summary>
        /// Throws at once if the token is already canceled. The enumerator is disposed only after
        /// the awaited loop ends, including when the loop fails.
        /// </summary>
        public static async Task<IList<ParallelAsyncTaskCompleted>> ForEach<TSource>([NotNull] this IEnumerable<TSource> source, [NotNull] ParallelAsyncOptions parallelOptions, [NotNull] ParallelAsyncForEachBody<TSource> body, [NotNull] Action<Exception> unhandledException)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (parallelOptions == null) throw new ArgumentNullException(nameof(parallelOptions));
            if (body == null) throw new ArgumentNullException(nameof(body));
            if (unhandledException == null) throw new ArgumentNullException(nameof(unhandledException));
            unhandledException = unhandledException ?? (e => App.Logger.Error(e, "Unhandled exception in ParallelAsync.ForEach"));
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();

            using (ParallelAsyncEnumerator<TSource> enumerator =
                new ParallelAsyncEnumerator<TSource>(new ParallelEnumeratorWrapper<TSource>(source), parallelOptions))
            {
                return await enumerator.ForEach(body, unhandledException).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the overload above, but takes an IParallelEnumerator directly, so the caller's
        /// enumerator controls how items are handed out.
        /// </summary>
        public static async Task<IList<ParallelAsyncTaskCompleted>> ForEach<TSource>([NotNull] this IParallelEnumerator<TSource> source, [NotNull] ParallelAsyncOptions parallelOptions, [NotNull] ParallelAsyncForEachBody<TSource> body, [NotNull] Action<Exception> unhandledException)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (parallelOptions == null) throw new ArgumentNullException(nameof(parallelOptions));
            if (body == null) throw new ArgumentNullException(nameof(body));
            if (unhandledException == null) throw new ArgumentNullException(nameof(unhandledException));

            unhandledException = unhandledException ?? (e => App.Logger.Error(e, "Unhandled exception in ParallelAsync.ForEach"));
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();

            using (ParallelAsyncEnumerator<TSource> enumerator = new ParallelAsyncEnumerator<TSource>(source, parallelOptions))
            {
                return await enumerator.ForEach(body, unhandledException).ConfigureAwait(false);
            }
        }
    }



    /// <summary>
    /// Adapts a sequential IEnumerator for concurrent callers. The wrapper owns the enumerator it
    /// creates and disposes it.
    /// </summary>
    public class ParallelEnumeratorWrapper<TSource> : IParallelEnumerator<TSource>
    {
        private readonly object _sourceLock;
        private readonly IEnumerator<TSource> _source;

        public ParallelEnumeratorWrapper([NotNull] IEnumerable<TSource> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            _sourceLock = new object();
            _source = source.GetEnumerator();
        }

        /// <summary>
        /// Taking the lock around both MoveNext and Current keeps each pair together, so two
        /// workers can never receive the same item or skip one. The index, runningCount and
        /// cancellationToken arguments are not used here.
        /// </summary>
        public bool TryMoveNext(int index, int runningCount, [CanBeNull] out TSource value, CancellationToken cancellationToken)
        {
            // Manual locking since IEnumerators aren't thread safe
            lock (_sourceLock)
            {
                bool hasValue = _source.MoveNext();
                value = !hasValue ? default(TSource) : _source.Current;
                return hasValue;
            }
        }

        public void Dispose()
        {
            _source?.Dispose();
        }
    }
}
