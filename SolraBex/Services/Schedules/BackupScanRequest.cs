using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules
{
    /// <summary>
    /// Backup scan request with it's own state.
    /// </summary>
    public class BackupScanRequest
    {
        private readonly DateTimeOffset _requestCreatedDate;

        /// <summary>
        /// Whether to defer uploads.
        /// </summary>
        public bool DeferUploads { get; set; } = true;

        /// <summary>
        /// Gets or sets the start delay.
        /// </summary>
        /// <value>
        /// The start delay.
        /// </value>
        public TimeSpan StartDelay { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupScanRequest"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage] // custom used by shared json serializer and so does not get covered in tests
        private BackupScanRequest()
        {
        }

        public BackupScanRequest([NotNull] IScheduleRecord record, BackupScanType backupScanType)
        {
            Record = record ?? throw new ArgumentNullException(nameof(record));
            BackupScanType = backupScanType;
            _requestCreatedDate = DateTimeOffset.Now;
        }

        /// <summary>
        /// Gets the database record for this scan request.
        /// </summary>
        public IScheduleRecord Record { get; }

        /// <summary>
        /// Gets the type of the backup scan requested. This is an immutable value.
        /// </summary>
        public BackupScanType BackupScanType { get; }

        /// <summary>
        /// Gets or sets the state of the scan request.
        /// </summary>
        public ScanRequestState ScanRequestState { get; set; }

        /// <summary>
        /// Flag to force a scan.
        /// </summary>
        public bool ForceScan { get; set; }

        /// <summary>
        /// Gets the DequeueDate for this scan request.
        /// </summary>
        public DateTimeOffset DequeueDate => _requestCreatedDate + StartDelay;

        /// <inheritdoc/>
        public override bool Equals([CanBeNull] object obj)
        {
            // Records are equal when they have the same scan type and equal Record values.
            // DeferUploads, StartDelay, state and ForceScan are ignored, so two requests differing
            // only in those count as the same request.
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Record.Equals is called without a null check, so a null Record throws here.
            return obj is BackupScanRequest backupScanRequest && BackupScanType == backupScanRequest.BackupScanType && Record.Equals(backupScanRequest.Record);
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public override int GetHashCode()
        {
            // The hash uses only Record, which stays consistent with Equals because equal requests
            // always have equal Records.
            return Record?.GetHashCode() ?? 0;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("Schedule={0} ({1}) | DeferUploads={2} | BackupScanType={3}", Record?.LocalPath, Record?.ScheduleId, DeferUploads, BackupScanType.ToString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.Schedules.BackupScanRequest::ToString()' is null.");
        }
    }
}
