namespace Amazon.CloudDrive.Infrastructure.Stats {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Provides a container for global CloudDrive photo and video library statistics
    /// </summary>
    public interface ICloudStats : INotifyPropertyChanging, INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// Photo totals from the cloud library: a count and a size in bytes. Count is int, but
        /// bytes are long to hold large libraries.
        /// </summary>
        int PhotosCount { get; }
        long PhotosBytes { get; }

        /// <summary>
        /// Video totals, laid out like the photo pair above.
        /// </summary>
        int VideosCount { get; }
        long VideosBytes { get; }

        /// <summary>
        /// Gets whether a refresh is in progress
        /// </summary>
        bool IsRefreshing { get; }

        /// <summary>
        /// Clears all statistics values
        /// </summary>
        void Clear();

        /// <summary>
        /// Refreshes the statistics from the CloudDrive API
        /// </summary>
        void Refresh();
    }
}
