namespace Amazon.CloudDrive.Helpers {
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the body for the async enumeration loop.
    /// </summary>
    public delegate Task ParallelAsyncForEachBody<in TSource>(
        TSource value,
        CancellationToken token);
}
