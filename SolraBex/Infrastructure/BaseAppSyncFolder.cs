/*
 * Manages the local folder that is mirrored to cloud storage: it checks whether a chosen path may
 * become that folder, sets it up, and reports whether it still exists and belongs to the signed-in
 * customer. Ownership is kept in two places, an extended file attribute on the folder holding the
 * customer id and a root record in the sync database, and checks such as ExistsAndValid require
 * both to agree with the configured sync path. Create writes the attribute, the root record and
 * the sync metadata, and only when all three succeed does it store the path in customer settings,
 * brand the folder and add it to favorites. Platform subclasses supply branding, favorites,
 * invalid paths and change watching.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Autofac;
using JetBrains.Annotations;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Base for platform sync-folder implementations; the abstract members are the platform hooks
    /// that Create and change tracking depend on.
    /// </summary>
    public abstract class BaseAppSyncFolder : IAppSyncFolder
    {
        public abstract IReadOnlyCollection<string> InvalidPaths { get; }
        public abstract bool SetBrandedIcon();
        public abstract bool AddSyncFolderToFavorites();
        public abstract IObservable<FileSystemEvent> Changed { get; }
        public abstract void StartWatchingForChanges();
        public abstract void StopWatchingForChanges();

        /// <summary>
        /// Extended attribute name whose value is the owning customer id; read by CustomerId,
        /// written by Create and checked on every ancestor by ArePathOrParentsValidForSync.
        /// </summary>
        public const string AmazonDriveRootAttribute = "com.amazon.drive.sync.root";
        protected IFileSystem FileSystem { get; }
        private readonly ICustomerInfo _customerInfo;
        private readonly ICustomerSettings _customerSettings;
        /// <summary>
        /// Wrapped so the database is fetched on each use through TryInvoke, which may yield null;
        /// each caller handles null on its own terms.
        /// </summary>
        private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabase;
        private readonly INodeService _nodeService;
        private readonly IExtendedFileAttributes _extendedFileAttributes;
        private readonly IFilesSyncMetadata _fileSyncMetadata;
        private readonly ILogger _logger;
        private readonly IAppInfo _appInfo;

        protected BaseAppSyncFolder(ICustomerInfo customerInfo, ICustomerSettings customerSettings, Mutable<IFilesSyncDatabase> filesSyncDatabase,
            INodeService nodeService, IExtendedFileAttributes extendedFileAttributes,
            IFilesSyncMetadata fileSyncMetadata, ILogger logger, IFileSystem fileSystem, IAppInfo appInfo)
        {
            _customerInfo = customerInfo;
            _customerSettings = customerSettings;
            _filesSyncDatabase = filesSyncDatabase;
            _nodeService = nodeService;
            _extendedFileAttributes = extendedFileAttributes;
            _fileSyncMetadata = fileSyncMetadata;
            _logger = logger;
            FileSystem = fileSystem;
            _appInfo = appInfo;
        }

        /// <summary>
        /// Reads the owner id from the folder at the configured path each time, so it reflects the
        /// attribute currently on disk rather than a cached value.
        /// </summary>
        public string CustomerId => _extendedFileAttributes.GetAttribute(Path, AmazonDriveRootAttribute);

        public SyncStatus Status
        {
            get
            {
                try
                {
                    // Reports the database's stored status only when both the database and the
                    // folder are available; otherwise it falls through to None.
                    var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
                    if (filesSyncDatabase != null && Exists())
                    {
                        return filesSyncDatabase.GetReportedStatus(Path);
                    }
                }
#pragma warning disable RCS1075
                // Ignoring any error is explicitly okay here due to the failure mode (the platform shows a success icon instead of failure/queued) being
                // not signficantly worse than what (other than changing something larger in the shared status icon interface) we could theoretically do.
                catch (Exception)
#pragma warning restore RCS1075
                {
                    //ignored
                }
                return SyncStatus.None;
            }

        }

        public string Path => _customerSettings.SyncPath;

        public bool IsSyncFolder(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            // Exact string comparison, so case or trailing-separator differences make two paths
            // for the same folder compare unequal.
            return path == Path;
        }

        public bool IsInSyncFolder(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (IsSyncFolder(path))
            {
                return true;
            }
            // The sync folder itself was accepted above; here anything under it must start with
            // the normalized sync path as a prefix.
            var prefix = PathEx.NormalizePathWithTrailingSlash(Path);
            return path.StartsWith(prefix);
        }

        public bool ValidateDrive([CanBeNull] string path)
        {
            if (path == null)
            {
                return false;
            }

            // Throws DatabaseCantBeInvokedException when the database can't be obtained, before
            // any drive check runs.
            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }
            var isValid = IsPathValidForSyncPath(path);
            if (!isValid)
            {
                // Only failures are counted; the specific reason is recorded as a health metric
                // inside IsPathValidForSyncPath.
                App.AddBusinessMetric(BusinessMetrics.SyncFolderSelection, 1, "BadLocation");
            }
            return isValid;
        }

        public bool ValidateCustomer([CanBeNull] string path)
        {
            if (path == null)
            {
                return false;
            }

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }
            // Rejects the path if it or any ancestor is already tagged as owned by a different
            // customer.
            var isPathParentsValid = ArePathOrParentsValidForSync(path);
            if (!isPathParentsValid)
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.SyncFolderConflict);
                App.AddBusinessMetric(BusinessMetrics.SyncFolderSelection, 1, "FolderConflict");
            }
            return isPathParentsValid;
        }

        public async Task<bool> Create(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }

            // Uses the root node stored in the database if there is one, otherwise asks the node
            // service; its NodeId becomes the NodeId of the new root record.
            var syncRoot = filesSyncDatabase.SyncRoot ?? await _nodeService.GetRootNode().ConfigureAwait(false);
            var folderInfo = new DirectoryInfo(path);
            // Stays true when the folder already existed and becomes false when this call creates
            // it; a false value later triggers adding the folder to favorites.
            var isCreated = true;
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
                // Refresh reloads the DirectoryInfo state after Create so the file system object
                // built from it later describes the folder that now exists.
                folderInfo.Refresh();
                _logger.Information("{syncFolderPath} was created", path);
                isCreated = false;
            }

            var hasAttributeSet = true;
            var existingCustomerId = _extendedFileAttributes.GetAttribute(path, AmazonDriveRootAttribute);
            // The attribute is written only when it differs; if it already matches,
            // hasAttributeSet stays true without a write.
            if (existingCustomerId != _customerInfo.CustomerId)
            {
                hasAttributeSet = _extendedFileAttributes.SetAttribute(path, AmazonDriveRootAttribute, _customerInfo.CustomerId);
            }
            var existingFileRecord = filesSyncDatabase.GetSyncRootFileRecord();
            var isRecordSet = true;
            // The root record is replaced when it is missing or points at another path, so only
            // one root record is kept and it follows the folder chosen here.
            if (existingFileRecord == null || existingFileRecord.LocalPath != path)
            {
                // If root record exists delete it
                if (existingFileRecord != null)
                {
                    filesSyncDatabase.DeleteFile(existingFileRecord);
                }

                // Set a new sync root
                existingFileRecord = new FilesSyncRecord(folderInfo.CreateFileSystemObject()) { NodeId = syncRoot.NodeId };
                existingFileRecord.IsRoot = true;
                existingFileRecord.Status = SyncStatus.Synced;
                existingFileRecord.ReportedStatus = SyncStatus.Processing;  // This initial value matches the behavior on Mac and Windows
                existingFileRecord.StatusChanged = DateTimeOffset.Now;
                existingFileRecord.LastSynced = DateTimeOffset.Now;
                existingFileRecord.CloudStatus = CloudStatus.Synced;
                isRecordSet = filesSyncDatabase.SaveFile(existingFileRecord, syncRoot);
            }

            // Runs whether the record was just saved or already existed, so metadata is refreshed
            // on every Create.
            var wasFileSyncMetadataSet = _fileSyncMetadata.Set(existingFileRecord.LocalPath, existingFileRecord.NodeId, existingFileRecord.Uuid, existingFileRecord.TargetType);
            var isBranded = false;
            // Branding and favorites are left out of success; a folder that fails branding is
            // still stored as the sync path.
            var success = hasAttributeSet && wasFileSyncMetadataSet && isRecordSet;
            _logger.Write(success ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                       "{syncFolderPath} setup {status}.",
                       path,
                       success ? "succeeded" : "failed");

            if (success)
            {
                _customerSettings.SyncPath = path;
                isBranded = SetBrandedIcon();
                _logger.Write(isBranded ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                           "{syncFolderPath} branding {status}.",
                           path,
                           isBranded ? "succeeded" : "failed");

                // A folder that already existed keeps isCreated true and skips favorites; a new
                // one takes its value from AddSyncFolderToFavorites.
                if (!isCreated)
                {
                    isCreated = AddSyncFolderToFavorites();
                    _logger.Write(isCreated ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                               "{syncFolderPath} favorites {status}.",
                               path,
                               isCreated ? "succeeded" : "failed");
                }
            }

            // Stricter than success, adding branding and favorites; it only feeds the metric and
            // is not returned.
            var cfSuccess = hasAttributeSet && wasFileSyncMetadataSet && isBranded && isRecordSet && isCreated;

            App.AddBusinessMetric(BusinessMetrics.SyncFolderCreated, 1, $"success={cfSuccess}");

            return success;
        }

        public bool ExistsAndValid()
        {
            // Short-circuits in cost order: a missing folder skips the attribute read, and a wrong
            // owner skips opening the database.
            return Exists() && BelongsToAuthenticatedCustomer() && SyncRecordExists();
        }

        public bool Exists()
        {
            try
            {
                // Reading Path can throw CustomerSettingNotProvidedException when no sync path is
                // configured; that case counts as not existing.
                return Directory.Exists(Path);
            }
            catch (CustomerSettingNotProvidedException)
            {
                return false;
            }
        }

        public bool BelongsToAuthenticatedCustomer()
        {
            try
            {
                return CustomerId == _customerInfo.CustomerId;
            }
            catch (CustomerSettingNotProvidedException)
            {
                return false;
            }

        }

        private bool SyncRecordExists()
        {
            // The database file is located by name under the app's storage path so it can be
            // checked without invoking the database.
            var syncDatabase = System.IO.Path.Combine(_appInfo.DatabaseStoragePath, _customerInfo.GetCustomerDatabaseFileName("sync.db"));
            if (!FileSystem.Exists(syncDatabase))
            {
                return false; // Syncdb hasn't even been started, let alone created
            }

            // GetSyncRootFileRecord will create a database if one is not present and insert an incorrect file record into the database
            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                return false;
            }

            var record = filesSyncDatabase.GetSyncRootFileRecord();
            if (record == null)
            {
                return false;
            }

            // I don't believe this is hit anymore because a record is created when a sync folder is created
            if (record.LocalPath == null)
            {
                // I'm leaving it here in case people upgrade from an older build w/ the old sync folder ownership logic
                record.SetPath(Path);
                // Adopts the current configured path for a record with none, so the check below
                // then passes and the stored record keeps the path for later calls.
                filesSyncDatabase.SaveFile(record);
            }
            return record.LocalPath == Path;
        }

        private bool IsPathValidForSyncPath(string folderPath)
        {

            // Each rejection records its own health metric and returns false at once, so only the
            // first failing rule is reported.
            var driveDetails = FileSystem.GetDriveDetails(folderPath);
            if (driveDetails == null)
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.InvalidSyncFolderOnUnknownDrive);
                return false;
            }

            // On the system drive only locations under the user's home path are allowed; for
            // example a folder under the user path passes, but one at the drive root is rejected.
            if (driveDetails.IsSystemDrive && !folderPath.IsPathChildOf(FileSystem.UserPath))
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.InvalidSyncFolderOnSystemDrive);
                return false;
            }

            // We could check against DriveType.Fixed but that would require seperate platform code for a local-first/cloud-first storage scenario... 
            if (driveDetails.IsExternal || driveDetails.IsRemovable || driveDetails.DriveProtocol.Equals("USB"))
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.InvalidSyncFolderOnExternalDrive);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Walks from the path up through each parent until GetParentPath returns null; an unset or
        /// empty attribute is accepted. For example, choosing /a/b/c when /a carries another
        /// customer's id returns false.
        /// </summary>
        private bool ArePathOrParentsValidForSync(string folderPath)
        {
            var path = folderPath;
            var customerId = _customerInfo.CustomerId;

            while (path != null)
            {
                var authorizedCustomerId = _extendedFileAttributes.GetAttribute(path, AmazonDriveRootAttribute);
                if (!string.IsNullOrEmpty(authorizedCustomerId) && authorizedCustomerId != customerId)
                {
                    return false;
                }

                path = PathEx.GetParentPath(path);
            }
            return true;
        }
        public virtual bool RemoveSyncFolderFromFavorites()
        {
            return true;
        }
    }
}
