using System;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Enumeration
{
    /// <summary>
    /// Builds a change bitmask by comparing a stored backup record with the file on disk, then
    /// checks it against combinations from settings.
    /// </summary>
    public sealed class BackupFileChangeDetector : IBackupFileChangeDetector
    {
        [NotNull]
        private readonly IAppSettings _appSettings;

        [NotNull]
        private readonly ISystemFileIdentifier _systemFileIdentifier;

        public BackupFileChangeDetector([NotNull] IAppSettings appSettings, [NotNull] ISystemFileIdentifier systemFileIdentifier)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (systemFileIdentifier == null) throw new ArgumentNullException(nameof(systemFileIdentifier));

            _appSettings = appSettings;
            _systemFileIdentifier = systemFileIdentifier;
        }

        /// <summary>
        ///     Compares an IAutoSaveRecord to a IFileSystemObject and returns a <see cref="ChangeIndicator" />.
        ///     This is used to determine if a file has changed or is new as per the passed in detection method.
        ///     If <paramref name="systemFileIdentifier" /> is included it will be used instead of the fso's identifier.
        /// </summary>
        public ChangeIndicator DetectChanges(IAutoSaveRecord record, IFileSystemObject fso, SystemFileIdentifier systemFileIdentifier = null)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (fso == null) throw new ArgumentNullException(nameof(fso));

            // Folders cannot have any change indicators with the exception of a new folder which we do not detect.
            if (record.TargetType == TargetType.Folder) return ChangeIndicator.None;

            var changeIndicators = ChangeIndicator.None;
            if (record.Size != fso.Size) changeIndicators |= ChangeIndicator.Size;

            if (record.ModifiedDate != fso.ModifiedDate) changeIndicators |= ChangeIndicator.ModifiedDate;

            // Looked up only when no identifier is passed in, so callers that already have one
            // skip the file system query.
            if (systemFileIdentifier == null) systemFileIdentifier = _systemFileIdentifier.GetFileIdFromPath(fso.TargetType, fso.Path);

            // When either identifier is missing, no identifier flag is set and only size and date
            // count.
            if (systemFileIdentifier != null && record.SystemFileIdentifier != null)
            {
                // Both parts differing gives the single SystemFileIdentifier flag, not
                // DeviceNumber plus FileNumber. For example, device 1 to 2 together with file 5 to
                // 9 sets SystemFileIdentifier alone.
                if (record.SystemFileIdentifier.DeviceIdentifier != systemFileIdentifier.DeviceIdentifier
                    && record.SystemFileIdentifier.FileIdentifier != systemFileIdentifier.FileIdentifier)
                {
                    changeIndicators |= ChangeIndicator.SystemFileIdentifier;
                }
                else if (record.SystemFileIdentifier.DeviceIdentifier != systemFileIdentifier.DeviceIdentifier)
                {
                    changeIndicators |= ChangeIndicator.DeviceNumber;
                }
                else if (record.SystemFileIdentifier.FileIdentifier != systemFileIdentifier.FileIdentifier)
                {
                    changeIndicators |= ChangeIndicator.FileNumber;
                }
            }

            return changeIndicators;
        }

        /// <summary>
        ///     Evaluate each combination set and see if the detection combination is a full match.
        ///     Null combination sets are not allowed.
        /// </summary>
        public bool HasChanged(ChangeIndicator changes, BackupScanType backupScanType)
        {
            // Both lists must be non-empty even though only one is used for a given scan type, so
            // a missing deep list also turns off quick scans.
            if (_appSettings.QuickScanChangeIndicatorCombinations == null
                || !_appSettings.QuickScanChangeIndicatorCombinations.Any()
                || _appSettings.DeepScanChangeIndicatorCombinations == null
                || !_appSettings.DeepScanChangeIndicatorCombinations.Any())
            {
                App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.InvalidOrMissingIndicators, 1L, null, LogEventLevel.Information);
                // Without valid rules, the file counts as unchanged, so nothing is re-uploaded.
                return false;
            }

            switch (backupScanType)
            {
                case BackupScanType.QuickScan:
                    // HasFlag needs every bit of a combination to be set. Say a combination is
                    // Size|ModifiedDate: changes holding only Size do not match, while
                    // Size|ModifiedDate|FileNumber do. A combination of None matches everything.
                    return _appSettings.QuickScanChangeIndicatorCombinations.Any(x => changes.HasFlag(x));
                case BackupScanType.DeepScan:
                    return _appSettings.DeepScanChangeIndicatorCombinations.Any(x => changes.HasFlag(x));
                default:
                    // Any new scan type has to be added here, or this call throws.
                    throw new ArgumentOutOfRangeException("BackupScanType " + backupScanType + " needs setup");
            }
        }
    }
}
