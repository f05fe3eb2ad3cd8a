using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    using static System.String;

    public static class LinqExtensions
    {
        /// <summary>
        /// Splits the list into subsets
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>([DisallowNull] this IEnumerable<T> list, int parts)
            => list.Select((item, index) => new { index, item })
            .GroupBy(x => x.index % parts)
            .Select(x => x.Select(y => y.item));


        /// <summary>
        /// Selects the distinct items by an key. This allows duplicate paths to be removed.
        /// </summary>
        public static IEnumerable<TKey> SelectDistinctBy<TSource, TKey>([DisallowNull] this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Yields the keys, not the source items. Only the first occurrence of each key is
            // returned, in source order; HashSet.Add returns false for a repeat.
            var cache = new HashSet<TKey>();

            foreach (var item in source)
            {
                var key = keySelector(item);
                if (cache.Add(key))
                {
                    yield return key;
                }
            }
        }

        /// <summary>
        /// Converts a single item to a IEnumerable
        /// 
        /// Used like:
        /// var customerWithOrders = customer.FromSingle().Concat(customer.Orders);
        /// </summary>
        public static IEnumerable<T> FromSingle<T>([DisallowNull] this T item)
        {
            yield return item;
        }


        /// <summary>
        /// Batches items from an enumerable lazily.
        /// This is ideal for very large lists of objects that need to be converted into smaller lists for an API or something else. 
        /// </summary>
        /// <typeparam name="T">The type of the object being batched</typeparam>
        /// <param name="source">The collection being batch</param>
        /// <param name="size">The number of items to include in a batch</param>
        public static IEnumerable<IEnumerable<T>> Batch<T>([DisallowNull] this IEnumerable<T> source, long size)
        {
            // Batch is an iterator, so this check runs only when enumeration starts, not at the
            // call.
            Require.IsGreaterThan(size, 0);

            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Every batch reads from the one shared enumerator, so batches must be read
                    // fully and in order. If a batch is skipped or only partly read, the next
                    // batch starts where reading stopped rather than on a size boundary.
                    // Materialising the outer sequence first (e.g. ToList) before reading the
                    // batches gives wrong groups.
                    yield return BatchElements(enumerator, size);
                }
            }
        }

        /// <summary>
        /// Batches items from an enumerable, but pauses between each batch.
        /// This is useful when you have a huge library and are scanning thousands of files at a time.
        /// </summary>
        /// <typeparam name="T">The type of the object being batched</typeparam>
        /// <param name="source">The collection being batched</param>
        /// <param name="batchSize">The number of items to include in a batch</param>
        /// <param name="waitTime">The delay between each batch, if more than one batch is required</param>
        public static IObservable<IEnumerable<T>> BatchWithDelay<T>([DisallowNull] this IEnumerable<T> source, long batchSize, TimeSpan waitTime, CancellationToken cancellationToken) =>
            Observable.Create<IEnumerable<T>>(async (obs) =>
            {
                try
                {
                    using (var enumerator = source.GetEnumerator())
                    {
                        // The loop has no increment step; moveNext is updated inside the body.
                        for (var moveNext = enumerator.MoveNext(); moveNext;)
                        {
                            // Cancellation between batches is reported as
                            // OperationCanceledException through OnError, not by throwing.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                obs.OnError(new OperationCanceledException("Batching Cancelled"));
                                return;
                            }
                            var batch = new List<T> {enumerator.Current};
                            // If the batch fills, the enumerator is left on its last item. If the
                            // source ends first, moveNext becomes false.
                            while (batch.Count < batchSize && (moveNext = enumerator.MoveNext()))
                            {
                                batch.Add(enumerator.Current);
                            }
                            // Each batch is a new list, so a subscriber can keep it after later
                            // batches arrive.
                            obs.OnNext(batch);

                            // Moves to the first item of the next batch, which the next pass reads
                            // through Current. Size 3 over 7 items gives 3, 3, 1.
                            moveNext = enumerator.MoveNext();
                            if (!moveNext) break;
                            // The wait happens only when another batch follows, so there is none
                            // after the last batch. Cancellation during the wait throws and
                            // reaches OnError through the catch.
                            await Task.Delay(waitTime, cancellationToken).ConfigureAwait(false);
                        }
                    }

                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
            });

        private static IEnumerable<T> BatchElements<T>(
          [DisallowNull] IEnumerator<T> enumerator,
          long batchSize)
        {
            // The caller's MoveNext already placed the enumerator on this item. The loop adds at
            // most batchSize - 1 more, e.g. size 3 gives 1 + 2.
            yield return enumerator.Current;
            for (var i = 0; i < batchSize - 1 && enumerator.MoveNext(); i++)
            {
                yield return enumerator.Current;
            }
        }

        /// <summary>
        /// Makes a hashset out of the enumerable
        /// </summary>
        public static HashSet<T> ToHashSet<T>([DisallowNull] this IEnumerable<T> source, [DisallowNull, AllowNull] IEqualityComparer<T> comparer = null) => new HashSet<T>(source, comparer ?? EqualityComparer<T>.Default);

        /// <summary>
        /// Performs an action on each item in the enumerable
        /// </summary>
        public static void ForEach<T>([DisallowNull] this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
