namespace Amazon.CloudDrive.Helpers {
    using System;
    using System.Threading;
    using JetBrains.Annotations;

    /// <summary>
    /// Represents a parallel enumerator which supports asynchronous item enumeration.
    /// </summary>
    /// <typeparam name="TSource">The type of item being enumerated.</typeparam>
    public interface IParallelEnumerator<TSource> : IDisposable {
        /// <summary>
        /// Move the enumerator to next item.
        /// </summary>
        /// <param name="index">The index position where the async enumeration loop current stands on.</param>
        /// <param name="runningCount">Number of running tasks of the async enumeration loop.</param>
        /// <param name="value">The next item in the sequence.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if successfully gets the next item and false if no more items in the sequence.</returns>
        bool TryMoveNext(int index, int runningCount, [CanBeNull] out TSource value, CancellationToken cancellationToken);
    }
}
