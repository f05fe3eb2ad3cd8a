/*
 * Observable photo and video totals, counts and bytes, filled from the local database. Refresh
 * reads all four totals in one database call under a lock and raises a change notification for
 * each property, with IsRefreshing marking the load for bindings. Clear sets the totals to zero
 * and also runs on dispose.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Stats
{
    public class CloudStats : ReactiveLiteObject, ICloudStats
    {
        public CloudStats([AllowNull] ICloudDriveDatabase cloudDriveDatabase)
        {
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveDatabase));
            }

            _statsLock = new object();
            // True until the first Refresh finishes, so a bound view shows loading at start.
            _isRefreshing = true;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        public int PhotosCount
        {
            get => _photosCount;
            set => this.RaiseAndSetIfChanged(ref _photosCount, value);
        }

        public long PhotosBytes
        {
            get => _photosBytes;
            set => this.RaiseAndSetIfChanged(ref _photosBytes, value);
        }

        public int VideosCount
        {
            get => _videosCount;
            set => this.RaiseAndSetIfChanged(ref _videosCount, value);
        }

        public long VideosBytes
        {
            get => _videosBytes;
            set => this.RaiseAndSetIfChanged(ref _videosBytes, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => this.RaiseAndSetIfChanged(ref _isRefreshing, value);
        }

        public void Clear()
        {
            PhotosCount = 0;
            PhotosBytes = 0;
            VideosCount = 0;
            VideosBytes = 0;
        }

        public void Refresh()
        {
            // Serializes refreshes: unlike the aggregation stats' try-lock, a second caller waits
            // here instead of skipping.
            lock (_statsLock)
            {
                try
                {
                    IsRefreshing = true;
                    // If this throws, the exception reaches the caller, the previous totals stay,
                    // and the finally block still clears IsRefreshing.
                    var counts = _cloudDriveDatabase.GetStats();
                    PhotosCount = counts.PhotosCount;
                    PhotosBytes = counts.PhotosBytes;
                    VideosCount = counts.VideosCount;
                    VideosBytes = counts.VideosBytes;
                }
                finally
                {
                    IsRefreshing = false;
                }
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The totals are zeroed whether or not disposing is true.
            Clear();
            base.Dispose(disposing);
        }

        private readonly object _statsLock;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private int _photosCount;
        private long _photosBytes;
        private int _videosCount;
        private long _videosBytes;
        private bool _isRefreshing;
    }
}
