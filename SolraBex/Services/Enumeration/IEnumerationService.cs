/*
 * Declares how schedule records and one-time manual upload paths are scanned, with separate
 * running flags and cancel calls for each kind, and an observable of scan requests to queue again.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem.Model;
using System.Threading;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Enumeration
{
    /// <summary>
    /// Scans scheduled and manual upload sources.
    /// </summary>
    public interface IEnumerationService : IDisposable
    {
        /// <summary>
        /// Emits scan requests that must be queued again.
        /// </summary>
        IObservable<BackupScanRequest> OnNeedsRequeue { get; }

        Task DeepScan(IScheduleRecord record);

        /// <summary>
        /// nextUploadTime may be left out, in which case it defaults to null.
        /// </summary>
        Task QuickScan(IScheduleRecord record, DateTimeOffset? nextUploadTime = null);

        bool IsAnyScheduleEnumerating { get; }

        /// <summary>
        /// Takes the one schedule record to cancel, unlike CancelManualUploadEnumeration, which
        /// takes none.
        /// </summary>
        Task CancelScheduleEnumeration(IScheduleRecord record);

        void ProcessFileEvent(string fileSystemPath, TargetType targetType, IScheduleRecord scheduleRecord);

        Task OneTimeMediaImport(IEnumerable<string> paths);

        /// <summary>
        /// With the defaults, destinationNodeId is null and uploadMediaOnly is false.
        /// </summary>
        void EnumerateOneTimeBackupUploadPaths(IEnumerable<string> paths, string destinationNodeId = null, bool uploadMediaOnly = false);

        /// <summary>
        /// Reports manual enumeration apart from IsAnyScheduleEnumerating, so each kind can be
        /// checked on its own.
        /// </summary>
        bool IsManualUploadsEnumerating { get; }

        /// <summary>
        /// Lets callers block until manual enumeration goes idle.
        /// </summary>
        ManualResetEvent ManualUploadsIdleEvent { get; }

        Task CancelManualUploadEnumeration();
    }
}
