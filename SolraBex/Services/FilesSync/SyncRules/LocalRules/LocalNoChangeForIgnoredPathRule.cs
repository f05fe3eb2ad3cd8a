using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// This rule will pass if the file system filter determines that the corresponding path
    /// should be excluded from the file system walker.
    ///
    /// Related to <see cref="LocalNoChangeRule"/>
    /// </summary>
    public class LocalNoChangeForIgnoredPathRule : LocalRule
    {
        private readonly IFileSystemFilter _filter;

        public LocalNoChangeForIgnoredPathRule(
            IFileSystemFilter filter)
            : base(null)
        {
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        /// <inheritdoc />
        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Only file system events are filtered here; walker or database events pass through to
            // other rules.
            if (!syncEvent.EventSource.HasFlag(EventSource.FileSystem)) return Task.FromResult(false);
            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null) return Task.FromResult(false);

            try
            {
                // The second argument is passed as false, as it stands in the filter's call.
                var isIgnored = _filter.IsIgnored(fileSyncRecord.LocalPath, false);
                return Task.FromResult(isIgnored);
            }
            catch (Exception e) when (e.IsFilePermissionOrIOException())
            {
                // Permission or IO issues will not allow a folder to be declared ignored.
                return Task.FromResult(false);
            }
        }
    }
}
