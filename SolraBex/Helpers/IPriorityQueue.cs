namespace Amazon.CloudDrive.Helpers {
    using System.Collections.Generic;

    /// <summary>
    /// For now exposes the minimum number methods required
    /// </summary>
    public interface IPriorityQueue<T> : IEnumerable<T> {
        /// <summary>
        /// Minimal priority queue. Dequeue and Peek return the item that ranks first under the
        /// implementation's ordering.
        /// </summary>
        void Enqueue(T item);
        T Dequeue();

        /// <summary>
        /// Non-throwing form of Dequeue. It returns false when Count is zero.
        /// </summary>
        bool TryDequeue(out T item);

        T Peek();

        int Count { get; }
    }
}
