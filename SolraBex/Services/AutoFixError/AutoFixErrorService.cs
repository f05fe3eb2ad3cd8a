/*
 * Applies the automatic fix for one errored upload record, choosing it by the record's error code.
 * The result is true only when the database call it ends with reports at least one affected row.
 * Every other error code throws InvalidOperationException, so callers should offer the fix only
 * for over quota, file not found and folder not found.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.AutoFixError
{
    /// <summary>
    /// Fixes the errors the error window offers a fix for: over quota opens the storage page and retries; a file or
    /// folder not found is retried when it is back, otherwise its records are removed.
    /// </summary>
    public class AutoFixErrorService : IAutoFixErrorService
    {
        private readonly IManualUploadDatabase _db;
        private readonly IAutoSaveDatabase _autoSaveDb;
        private readonly ICloudDriveWebNavigator _webNavigator;
        private readonly IFileSystem _fileSystem;
        private readonly ILogger _logger;

        public AutoFixErrorService([NotNull] IManualUploadDatabase db, [NotNull] IAutoSaveDatabase autoSaveDb,
            [NotNull] ICloudDriveWebNavigator webNavigator, [NotNull] IFileSystem fileSystem, [NotNull] ILogger logger)
        {
            _db = db;
            _autoSaveDb = autoSaveDb;
            _webNavigator = webNavigator;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public bool TryFixError([NotNull] UploadRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            _logger.Information("Fixing {error} of {record}", record.ErrorCode, record);
            switch (record.ErrorCode)
            {
                case TransferError.CloudDriveOverQuota:
                    _webNavigator.NavigateTo(CloudDriveLink.ManageStorage);
                    // The storage page is opened first, and then the record is queued for retry,
                    // stamped with the local current time.
                    return _db.RetryErroredRecord(record, DateTimeOffset.Now) > 0;
                case TransferError.FileNotFound:
                case TransferError.FolderNotFound:
                    // If the path exists again, the record is retried as is and nothing is
                    // deleted.
                    if (_fileSystem.Exists(record.Path))
                        return _db.RetryErroredRecord(record, DateTimeOffset.Now) > 0;
                    // The auto-save record is looked up by path within the record's own schedule,
                    // so a record for the same path under another schedule is left alone.
                    var autoSaveRecord = _autoSaveDb.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId);
                    if (autoSaveRecord != null)
                        _autoSaveDb.DeleteAutoSaveRecord(autoSaveRecord);
                    // The result reflects only the deletion of the upload record, not whether an
                    // auto-save record was removed.
                    return _db.DeleteUploadRecord(record) > 0;
                default:
                    throw new InvalidOperationException($"{record.ErrorCode} can't be fixed automatically");
            }
        }
    }
}
