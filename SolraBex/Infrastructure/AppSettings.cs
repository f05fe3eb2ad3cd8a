/*
 * Exposes the app's tunable values as read-only properties backed by a settings database:
 * intervals, retry and back-off limits, queue and buffer sizes, feature flags, default choices and
 * service addresses. Every property except two passes its built-in default to _db.AutoGet and
 * returns what that call gives back. AutoGet is called again on every read, and this class keeps
 * no copy of any value. A few defaults are worked out at read time from other properties or from
 * the machine, such as processor count and physical memory, so they use whatever those inputs
 * return at that moment. The constructor stores the database and then registers it through
 * SetupWatcher from the ReloadSettingsOnChange base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using Foundation;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Thread safe app settings
    /// </summary>
    public class AppSettings : ReloadSettingsOnChange, IAppSettings
    {
        public const string SettingsFile = "app-settings.json";
        /// <summary>
        /// One shared empty array serves as the default for DeprecatedMarketplaceIds, so building
        /// that default on each read allocates nothing.
        /// </summary>
        private static readonly IEnumerable<string> EmptyListOfStrings = Array.Empty<string>();

        /// <summary>
        /// This is the only state the class holds. It is readonly and set once in the constructor,
        /// every settings property reads through it, and it is also the store handed to the base
        /// class watcher.
        /// </summary>
        private readonly ISettingsDatabase _db;

        /// <summary>
        /// Takes the settings store that all properties below read from.
        /// </summary>
        [UsedImplicitly]
        public AppSettings([NotNull] ISettingsDatabase db)
        {
            // The null check runs before the field is assigned or the watcher is set up, so a null
            // store fails here with ArgumentNullException and no instance is built around it.
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }
            _db = db;

            // Called last, once _db is assigned and known to be non-null, so any property the base
            // class reads from here on has a store to go to.
            SetupWatcher(_db);
        }

        /// <summary>
        /// [UsedImplicitly] on each member is a JetBrains annotation that stops unused-member
        /// warnings for code reached indirectly; it has no effect at run time.
        /// </summary>
        [UsedImplicitly]
        public int AutoSaveSchedulePollIntervalInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public int ScheduleWorkerMaxEnumeratingThreads => _db.AutoGet(4);

        [UsedImplicitly]
        public int DatabaseWriteLockTimeoutInSeconds => _db.AutoGet(10 * 60); // 10 minutes

        [UsedImplicitly]
        public int DatabaseOptimizeIntervalInSeconds => _db.AutoGet(60 * 60); // 1 hour

        [UsedImplicitly]
        public int SyncPollIntervalInSeconds => _db.AutoGet(60); // 1 minute

        [UsedImplicitly]
        public int SyncMaxQueues => _db.AutoGet(20);

        /// <summary>
        /// 64 KiB is 65536 bytes. Convert.ToInt32 turns the Kibibytes result into the int this
        /// property returns, and it would throw OverflowException only for sizes beyond
        /// int.MaxValue.
        /// </summary>
        [UsedImplicitly]
        public int FileStreamUploadBuffer => _db.AutoGet(Convert.ToInt32(64.Kibibytes()));

        /// <summary>
        /// Uses the same 65536-byte default as the upload stream buffer.
        /// </summary>
        [UsedImplicitly]
        public int FileStreamDownloadBuffer => _db.AutoGet(Convert.ToInt32(64.Kibibytes()));

        [UsedImplicitly]
        public int FolderStatusUpdateIntervalInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int FileSystemDatabaseMaxInsertSize => _db.AutoGet(1000);

        [UsedImplicitly]
        public int FolderScannerRescanIntervalInSeconds => _db.AutoGet(24 * 60 * 60); // 1 day

        [UsedImplicitly]
        public int BackupScannerCheckIntervalInHours => _db.AutoGet(24);

        [UsedImplicitly]
        public int BackupScanIntervalInHours => _db.AutoGet(14 * 24); // hours in 2 weeks

        /// <summary>
        /// Deep scans default to every 168 hours, half the 336-hour interval of
        /// BackupScanIntervalInHours above.
        /// </summary>
        [UsedImplicitly]
        public int BackupDeepScanIntervalInHours => _db.AutoGet(7 * 24); // hours in 1 week

        [UsedImplicitly]
        public int NonBusinessHoursOffsetInHours => _db.AutoGet(19);

        [UsedImplicitly]
        public int FileScannerMaxQueues => _db.AutoGet(12);

        [UsedImplicitly]
        public int SyncReconciliationPollIntervalInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int FileScannerPollIntervalInSeconds => _db.AutoGet(30); // 30 seconds

        [UsedImplicitly]
        public int KillMessageShowTimeInSeconds => _db.AutoGet(30);

        /// <summary>
        /// 86400 seconds is one day.
        /// </summary>
        [UsedImplicitly]
        public int CloudDriveAccountRefreshTimeInSeconds => _db.AutoGet(86400);

        /// <summary>
        /// 60*60*24*7 multiplies out to 604800 seconds.
        /// </summary>
        [UsedImplicitly]
        public int CloudDriveEndpointsCacheAgeInSeconds => _db.AutoGet(60 * 60 * 24 * 7); // ~ 1 complete week

        [UsedImplicitly]
        public int CloudDriveEndpointsRetries => _db.AutoGet(10);

        [UsedImplicitly]
        public int CloudDriveEndpointsBetweenRetriesInSeconds => _db.AutoGet(60);

        /// <summary>
        /// 2 GiB is 2147483648 bytes; Gibibytes returns a long.
        /// </summary>
        [UsedImplicitly]
        public long CloudDriveGetChangesDatabaseMaxBytesStoredInMemory => _db.AutoGet(2.Gibibytes());

        /// <summary>
        /// 200 MiB is 209715200 bytes. It is the floor for
        /// CloudDriveGetChangesDatabaseBytesStoredInMemory below.
        /// </summary>
        [UsedImplicitly]
        public long CloudDriveGetChangesDatabaseMinBytesStoredInMemory => _db.AutoGet(200.Mebibytes());

        /// <summary>
        /// This is one eighth, given as a float literal, and the in-memory sizing below multiplies
        /// physical memory by it. 0.125 is exact in binary, so widening it to double loses nothing.
        /// </summary>
        [UsedImplicitly]
        public double CloudDriveGetChangeDatabaseSystemMemoryUsageFactor => _db.AutoGet(0.125f);

        [UsedImplicitly]
        public int CloudPickerNodeSizingTimeoutInMilliseconds => _db.AutoGet(1000);

        /// <summary>
        /// Clamps an eighth of physical memory between the maximum and minimum properties: Math.Min
        /// caps the product at the maximum, then Math.Max lifts it to the minimum. With the
        /// defaults, 8 GiB of RAM gives 1 GiB, which is inside the range; 32 GiB gives 4 GiB,
        /// capped to 2 GiB; 1 GiB gives 128 MiB, raised to 200 MiB. The cast to long drops any
        /// fraction, and the clamped figure is only the default handed to AutoGet.
        /// </summary>
        [UsedImplicitly]
        public long CloudDriveGetChangesDatabaseBytesStoredInMemory =>
            _db.AutoGet(Math.Max(
                Math.Min((long)(NSProcessInfo.ProcessInfo.PhysicalMemory * CloudDriveGetChangeDatabaseSystemMemoryUsageFactor),
                    CloudDriveGetChangesDatabaseMaxBytesStoredInMemory),
                CloudDriveGetChangesDatabaseMinBytesStoredInMemory));


        /// <summary>
        /// 999 MiB is 1047527424 bytes.
        /// </summary>
        [UsedImplicitly]
        public long CloudDriveGetChangesCheckpointMaxSizeInBytes => _db.AutoGet(999.Mebibytes());

        [UsedImplicitly]
        public int CloudDriveGetChangesTimeInSeconds => _db.AutoGet(30 * 60);

        /// <summary>
        /// Defaults to 1800 seconds, set against 120 seconds for the push-disabled case below.
        /// </summary>
        [UsedImplicitly]
        public int CloudDriveGetChangesPushEnabledTimeInSeconds => _db.AutoGet(30 * 60);

        [UsedImplicitly]
        public int CloudDriveGetChangesPushDisabledTimeInSeconds => _db.AutoGet(2 * 60);

        [UsedImplicitly]
        public int CloudDriveGetChangesNotificationThrottleInSeconds => _db.AutoGet(10);

        [UsedImplicitly]
        public int WorkerManagerCleanupTimeInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int CloudDriveServiceDownloadMinTransferBytesPerSecond => _db.AutoGet(500); // 500 bytes per second is a minimum bound to be used

        [UsedImplicitly]
        public int MaxConsecutiveSlowDownloadEvents => _db.AutoGet(5);

        [UsedImplicitly]
        public int CloudDriveServiceGetChangesLimitSize => _db.AutoGet(200);

        /// <summary>
        /// 4 KiB is 4096 bytes, converted to int in the same way as the stream buffers above.
        /// </summary>
        [UsedImplicitly]
        public int CloudDriveServiceUploadNetworkBuffer => _db.AutoGet(Convert.ToInt32(4.Kibibytes()));

        [UsedImplicitly]
        public int CloudDriveServiceUploadTimeoutInSeconds => _db.AutoGet(2 * 60);

        [UsedImplicitly]
        public int CloudDriveServiceUploadMinTransferBytesPerSecond => _db.AutoGet(500); // 500 bytes per second is a minimum bound to be used

        [UsedImplicitly]
        public int MaxConsecutiveSlowUploadEvents => _db.AutoGet(5);

        [UsedImplicitly]
        public int CloudDriveServiceUploadMaxRetries => _db.AutoGet(3);

        /// <summary>
        /// Period over which download speed events are gathered before they are published together.
        /// </summary>
        [UsedImplicitly]
        public TimeSpan MonitorTransferMetricsBuffer => _db.AutoGet(TimeSpan.FromSeconds(1));

        /// <summary>
        /// Uses the same 4096-byte default as the upload network buffer.
        /// </summary>
        [UsedImplicitly]
        public int CloudDriveServiceDownloadNetworkBuffer => _db.AutoGet(Convert.ToInt32(4.Kibibytes()));

        [UsedImplicitly]
        public int CloudDriveServiceDownloadTimeoutInSeconds => _db.AutoGet(2 * 60);

        [UsedImplicitly]
        public int NetworkAvailabilityCheckTimeInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public int NetworkThrottlingMaxSleepTimeInSeconds => _db.AutoGet(32);

        [UsedImplicitly]
        public int NetworkThrottlingMaxUploadTransferKiloBytesPerSecond => _db.AutoGet(0);

        [UsedImplicitly]
        public int NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond => _db.AutoGet(0);

        [UsedImplicitly]
        public int DisconnectedNetworkAvailabilityCheckTimeInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int CloudDriveServiceRetries => _db.AutoGet(5);

        [UsedImplicitly]
        public double CloudDriveServiceBackOffFactor => _db.AutoGet(2.0);

        [UsedImplicitly]
        public int CloudDriveServiceMaxBackOffInSeconds => _db.AutoGet(3 * 60);

        [UsedImplicitly]
        public int CloudDriveNetworkTimeoutInSeconds => _db.AutoGet(1);

        [UsedImplicitly]
        public int PandaServiceMaxBackOffInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public double PandaServiceBackOffFactor => _db.AutoGet(2.0);

        [UsedImplicitly]
        public int PandaServiceRetries => _db.AutoGet(5);

        [UsedImplicitly]
        public int PandaNetworkTimeoutInSeconds => _db.AutoGet(1);

        [UsedImplicitly]
        public int AccessTokenTimeBetweenRetriesInSeconds => _db.AutoGet(15);

        [UsedImplicitly]
        public int AccessTokenMaxRetries => _db.AutoGet(5);

        /// <summary>
        /// Together with the window below, the default allows five restarts within 15 seconds.
        /// </summary>
        [UsedImplicitly]
        public int WorkerMaxRestarts => _db.AutoGet(5);

        [UsedImplicitly]
        public int WorkerMaxRestartsWindowInSeconds => _db.AutoGet(15);

        /// <summary>
        /// The customer-facing download queue range defaults to 1 through 8, which is wider than
        /// the DownloadMaxQueues default of 4.
        /// </summary>
        [UsedImplicitly]
        public int CustomerSettingsMaxSupportedDownloadQueues => _db.AutoGet(8);

        [UsedImplicitly]
        public int CustomerSettingsMinSupportedDownloadQueues => _db.AutoGet(1);

        [UsedImplicitly]
        public bool IgnoreCustomerSettingsDownloadQueuesSetting => _db.AutoGet(false);

        [UsedImplicitly]
        public int DownloadMaxQueues => _db.AutoGet(4);

        /// <summary>
        /// Multiplies the processor count by MaxNumberOfQueuesPerProcessorCore, caps the result at
        /// DownloadMaxQueues and keeps it at least 1. With the defaults of 1.0 per core and a cap
        /// of 4, 2 cores give 2 and 8 cores give 4. Math.Min and Math.Max work in double here, and
        /// Convert.ToInt32 rounds to the nearest integer with ties to even, so 3 cores at 1.5 per
        /// core give 4.5, which becomes 4.
        /// </summary>
        [UsedImplicitly]
        public int DownloadQueues =>
            _db.AutoGet(Convert.ToInt32(Math.Max(1, Math.Min(DownloadMaxQueues, System.Environment.ProcessorCount * MaxNumberOfQueuesPerProcessorCore))));

        [UsedImplicitly]
        public int DownloadDelayInSeconds => _db.AutoGet(0);

        [UsedImplicitly]
        public long ParallelDownloadMinPartSizeInBytes => _db.AutoGet(250.Mebibytes());

        [UsedImplicitly]
        public int ParallelDownloadMaxParts => _db.AutoGet(4);

        [UsedImplicitly]
        public int ManualDownloadMaxRetries => _db.AutoGet(5);

        [UsedImplicitly]
        public int ManualDownloadPollIntervalInSeconds => _db.AutoGet(15);

        /// <summary>
        /// Defaults to 30 seconds past CloudDriveServiceDownloadTimeoutInSeconds, read when this
        /// property is read. That is 120 + 30 = 150 seconds unless the download timeout is itself
        /// overridden.
        /// </summary>
        [UsedImplicitly]
        public int ManualDownloadQueueTimeoutInSeconds => _db.AutoGet(CloudDriveServiceDownloadTimeoutInSeconds + 30);

        /// <summary>
        /// Mirrors the manual download timeout: CloudDriveServiceUploadTimeoutInSeconds plus 30,
        /// which is 150 seconds with the defaults.
        /// </summary>
        [UsedImplicitly]
        public int ManualUploadQueueTimeoutInSeconds => _db.AutoGet(CloudDriveServiceUploadTimeoutInSeconds + 30);

        [UsedImplicitly]
        public int SyncEngineQueueTimeoutInSeconds => _db.AutoGet(2 * 60);

        [UsedImplicitly]
        public int TransferMetricsMetricsMaxCount => _db.AutoGet(1000);

        [UsedImplicitly]
        public int TransferMetricsMaxWindowInSeconds => _db.AutoGet(3600);

        [UsedImplicitly]
        public int CustomerSettingsMaxSupportedUploadQueues => _db.AutoGet(8);

        [UsedImplicitly]
        public int CustomerSettingsMinSupportedUploadQueues => _db.AutoGet(1);

        [UsedImplicitly]
        public bool IgnoreCustomerSettingsUploadQueuesSetting => _db.AutoGet(false);

        /// <summary>
        /// 50000 MiB is 52428800000 bytes, a value an int could not hold.
        /// </summary>
        [UsedImplicitly]
        public long CloudDriveServiceUploadMaxFileSizeInBytes => _db.AutoGet(50000.Mebibytes());

        /// <summary>
        /// Uses the same clamp as DownloadQueues but is capped by UploadMaxQueues, declared further
        /// down; declaration order does not matter because each property is evaluated on read. With
        /// the defaults, 4 cores give min(4, 4.0) = 4, and 1 core gives 1.
        /// </summary>
        [UsedImplicitly]
        public int UploadQueues =>
            _db.AutoGet(Convert.ToInt32(Math.Max(1, Math.Min(UploadMaxQueues, System.Environment.ProcessorCount * MaxNumberOfQueuesPerProcessorCore))));

        [UsedImplicitly]
        public int UploadDelayInSeconds => _db.AutoGet(0);

        [UsedImplicitly]
        public int UploadMaxQueues => _db.AutoGet(4);

        [UsedImplicitly]
        public int ManualUploadMaxRetries => _db.AutoGet(5);

        [UsedImplicitly]
        public int ManualUploadPollIntervalInSeconds => _db.AutoGet(15);

        [UsedImplicitly]
        public int SessionPingTimeInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public int SettingsRefreshTimeInSeconds => _db.AutoGet(60 * 60);

        [UsedImplicitly]
        public int DefaultAutoUpdateAfterTimeInSeconds => _db.AutoGet(30 * 60);

        [UsedImplicitly]
        public int NotifyOverQuotaAfterTimeInSeconds => _db.AutoGet(24 * 60 * 60); // notify after 1 day

        /// <summary>
        /// Both DownloadQueues and UploadQueues multiply the processor count by this per-core
        /// factor. As a double it may be fractional, and any rounding happens there through
        /// Convert.ToInt32.
        /// </summary>
        [UsedImplicitly]
        public double MaxNumberOfQueuesPerProcessorCore => _db.AutoGet(1.0);

        [UsedImplicitly]
        public double MaxNumberOfNetworkConnectionsPerProcessorCore => _db.AutoGet(12.0);

        /// <summary>
        /// Multiplies the processor count by MaxNumberOfNetworkConnectionsPerProcessorCore, with a
        /// floor of 10 and no cap. With the default of 12.0, 1 core gives 12 and 4 cores give 48; a
        /// factor of 2.0 on 4 cores would give 8, raised to 10.
        /// </summary>
        [UsedImplicitly]
        public int MaxNumberOfConcurrentNetworkConnections =>
            _db.AutoGet(Convert.ToInt32(Math.Max(10.0, System.Environment.ProcessorCount * MaxNumberOfNetworkConnectionsPerProcessorCore)));

        [UsedImplicitly]
        public int MaxNumberOfServicePoints => _db.AutoGet(0);

        [UsedImplicitly]
        public int MaxIdleTimeOfServicePointsInMilliseconds => _db.AutoGet(10_000); // 10 seconds

        [UsedImplicitly]
        public int StatusWindowStatisticsRefreshTimeInSeconds => _db.AutoGet(10);

        /// <summary>
        /// 50 MiB is 52428800 bytes, the same as the MultipartUploadMinSizeInBytes and
        /// FileSizeThreshold defaults.
        /// </summary>
        [UsedImplicitly]
        public long ResumableUploadsMinSizeInBytes => _db.AutoGet(50.Mebibytes());

        [UsedImplicitly]
        public bool ResumableUploadsEnabled => _db.AutoGet(true);

        [UsedImplicitly]
        public int ResumableMaxRetryLaterTimeInSeconeds => _db.AutoGet(2 * 60);

        /// <summary>
        /// 86400 seconds is one day.
        /// </summary>
        [UsedImplicitly]
        public int ResumableMaxCompletingTimeInSeconds => _db.AutoGet(24 * 60 * 60);

        [UsedImplicitly]
        public int SendCrashLogsTimeInSeconds => _db.AutoGet(10 * 60);

        [UsedImplicitly]
        public int SendPmetLogsTimeInSeconds => _db.AutoGet(10 * 60);

        [UsedImplicitly]
        public int SendBusinessMetricsTimeInSeconds => _db.AutoGet(10 * 60);
        
        [UsedImplicitly]
        public int SendUserLogsTimeInSeconds => _db.AutoGet(10 * 60);

        /// <summary>
        /// 864000 seconds is ten days.
        /// </summary>
        [UsedImplicitly]
        public int DeleteCrashLogsTimeInSeconds => _db.AutoGet(10 * 24 * 60 * 60);

        [UsedImplicitly]
        public int ServiceAvailabilityCheckTimeInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public int ServiceUnavailabilityCheckTimeInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int WorkerRunLoopCheckInSeconds => _db.AutoGet(10);

        /// <summary>
        /// The default rate of 100 for enabled throttling lies inside the 1 to 99999 range set by
        /// the two bounds below.
        /// </summary>
        [UsedImplicitly]
        public int CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled => _db.AutoGet(100);

        [UsedImplicitly]
        public int CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond => _db.AutoGet(1);

        [UsedImplicitly]
        public int CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond => _db.AutoGet(99999);

        [UsedImplicitly]
        public string MinimumSupportedWindowsVersion => _db.AutoGet("6.1.0.0");

        [UsedImplicitly]
        public string MinimumSupportedMacVersion => _db.AutoGet("10.10.0");

        [UsedImplicitly]
        public int CampaignWindowTimeoutInSeconds => _db.AutoGet(15);

        [UsedImplicitly]
        public int CloudDriveScannerRescanIntervalInSeconds => _db.AutoGet(3600);

        [UsedImplicitly]
        public int NotificationsNetworkTimeoutInSeconds => _db.AutoGet(1);

        [UsedImplicitly]
        public int NotificationsRequestTimeoutInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int NotificationsMaxBackOffInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public double NotificationsBackOffFactor => _db.AutoGet(2.0);

        [UsedImplicitly]
        public int NotificationsRetries => _db.AutoGet(5);

        /// <summary>
        /// 900 seconds.
        /// </summary>
        [UsedImplicitly]
        public int NotificationsConnectionRefreshTimeInSeconds => _db.AutoGet(15 * 60);

        [UsedImplicitly]
        public bool PushNotificationsEnabled => _db.AutoGet(true);

        [UsedImplicitly]
        public int FileSyncSelectionCacheInvalidationInSeconds => _db.AutoGet(1800);

        [UsedImplicitly]
        public bool NotificationsUseScopedAuthentication => _db.AutoGet(false);

        [UsedImplicitly]
        public int PushChangesServiceDedupeWindowInSeconds => _db.AutoGet(2);
        
        /// <summary>
        /// 21600 seconds, or six hours, is the ceiling; the minimum below is 60 seconds.
        /// </summary>
        [UsedImplicitly]
        public int SyncEngineOperationMaxBackOffInSeconds => _db.AutoGet(6 * 60 * 60);

        [UsedImplicitly]
        public int SyncEngineOperationMinBackOffInSeconds => _db.AutoGet(1 * 60);

        [UsedImplicitly]
        public double SyncEngineOperationBackOffFactor => _db.AutoGet(2.0);

        [UsedImplicitly]
        public int SyncEngineOperationMinRetriesBeforeBackOff => _db.AutoGet(5);

        /// <summary>
        /// The minimum and maximum both default to 1800 seconds and the factor to 1.0, so these
        /// defaults alone leave no range between the bounds.
        /// </summary>
        [UsedImplicitly]
        public int ResumableCompletionSyncMaxBackOffInSeconds => _db.AutoGet(30 * 60);

        [UsedImplicitly]
        public int ResumableCompletionSyncMinBackOffInSeconds => _db.AutoGet(30 * 60);

        /// <summary>
        /// Both bounds are 300 seconds, the same equal-bounds pattern as the sync values above but
        /// with a shorter span.
        /// </summary>
        [UsedImplicitly]
        public int ResumableCompletionManualUploadMaxBackOffInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public int ResumableCompletionManualUploadMinBackOffInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public double ResumableCompletionBackOffFactor => _db.AutoGet(1.0);

        [UsedImplicitly]
        public int ResumableCompletionMinRetriesBeforeBackOff => _db.AutoGet(-1);

        /// <summary>
        /// 43200 seconds is twelve hours.
        /// </summary>
        [UsedImplicitly]
        public int ResumableCompletionMaxTotalWaitTimeInSeconds => _db.AutoGet(60 * 60 * 12);

        [UsedImplicitly]
        public int MassDeletesNotificationWindowInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public int MassDeletesThresholdForCurrentWindow => _db.AutoGet(200);

        /// <summary>
        /// One hour between notifications, while each counting window lasts 30 seconds with a
        /// threshold of 200 deletes.
        /// </summary>
        [UsedImplicitly]
        public int WaitTimeBetweenMassDeletesNotificationsInSeconds => _db.AutoGet(60 * 60);

        [UsedImplicitly]
        public int FilesSyncRecordCacheMemoryLimitInMegaBytes => _db.AutoGet(5);
        
        /// <summary>
        /// Thirty seconds, written as hh:mm:ss text in the format TimeSpan.Parse reads. The
        /// property returns the string itself, so a caller that needs a TimeSpan has to parse it.
        /// </summary>
        [UsedImplicitly]
        public string FilesSyncRecordCachePollingIntervalToEnforceMemoryLimit => _db.AutoGet("00:00:30");
        
        [UsedImplicitly]
        public long FilesSyncRecordCacheItemSlidingExpirationTimeInSeconds => _db.AutoGet(120);

        /// <summary>
        /// 1296000 seconds is fifteen days.
        /// </summary>
        [UsedImplicitly]
        public int NotifyForUpdateInSeconds => _db.AutoGet(60 * 60 * 24 * 15);

        [UsedImplicitly]
        public int BackupWatcherPollIntervalInSeconds => _db.AutoGet(30);

        [UsedImplicitly]
        public bool DefaultOnboardingDedupeChecked => _db.AutoGet(true);
        
        [UsedImplicitly]
        public bool DefaultPostOnboardingDedupeChecked => _db.AutoGet(false);

        [UsedImplicitly]
        public ContentFilter DefaultOnboardingContentFilter => _db.AutoGet(ContentFilter.PhotosAndVideo);
        
        [UsedImplicitly]
        public ContentFilter DefaultPostOnboardingContentFilter => _db.AutoGet(ContentFilter.PhotosAndVideo);

        [UsedImplicitly]
        public UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption DefaultOnboardingIntervalOption => _db.AutoGet(UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption.Immediate);
     
        [UsedImplicitly]
        public UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption DefaultPostOnboardingIntervalOption => _db.AutoGet(UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption.Immediate);
        
        [UsedImplicitly]
        public int PendingNodeNeedsCompletionMinRetriesBeforeBackoff => _db.AutoGet(0);
        
        [UsedImplicitly]
        public int PendingNodeNeedsCompletionMinBackoffInSeconds => _db.AutoGet(1 * 60);
        
        [UsedImplicitly]
        public int PendingNodeNeedsCompletionMaxBackoffInSeconds => _db.AutoGet(5 * 60);

        [UsedImplicitly]
        public double PendingNodeNeedsCompletionBackoffFactor => _db.AutoGet(1.0);

        /// <summary>
        /// 3600 seconds is one hour.
        /// </summary>
        [UsedImplicitly]
        public int PendingNodeNeedsCompletionAbortRetryInSeconds => _db.AutoGet(60 * 60);

        [UsedImplicitly]
        public double LowPriorityUploadDistributionFactor => _db.AutoGet(0.25);

        [UsedImplicitly]
        public long FileSizeThreshold => _db.AutoGet(50.Mebibytes());

        [UsedImplicitly]
        public int UploadRecordsCacheMaxSize => _db.AutoGet(150);
        
        [UsedImplicitly]
        public int MetricsMaxRetainFileCount => _db.AutoGet(200);
        
        [UsedImplicitly]
        public int MaxMetricEntriesPerBatch => _db.AutoGet(300);

        /// <summary>
        /// Returns 65536 bytes directly without AutoGet, so unlike the other properties this value
        /// does not come from the settings store.
        /// </summary>
        [UsedImplicitly]
        public long MaxMetricBatchFileSizeInBytes => 64.Kibibytes();

        /// <summary>
        /// This is also a fixed value that skips AutoGet, so the store cannot change it.
        /// </summary>
        [UsedImplicitly]
        public int MaxMetricBatchOpenTimeInMinutes => 20;

        /// <summary>
        /// 3600 seconds is one hour.
        /// </summary>
        [UsedImplicitly]
        public int MinMetricBatchUploadIntervalInSeconds => _db.AutoGet(3600);

        [UsedImplicitly]
        public int MaxMetricBatchExpirationTimeInDays => _db.AutoGet(7);

        [UsedImplicitly]
        public double NearQuotaValueInPercent => _db.AutoGet(90.0);

        /// <summary>
        /// 10 GiB is 10737418240 bytes, returned as a double. The percentage above is a separate
        /// threshold.
        /// </summary>
        [UsedImplicitly]
        public double NearQuotaValueInBytes => _db.AutoGet(10.Gibibytes());

        [UsedImplicitly]
        public bool EnableRebrandWelcomeView => _db.AutoGet(false);

        [UsedImplicitly]
        public bool EnableBacktrace => _db.AutoGet(true);

        [UsedImplicitly]
        public bool EnableReupdate => _db.AutoGet(true);

        /// <summary>
        /// 168 hours is one week.
        /// </summary>
        [UsedImplicitly]
        public int ReupdateIntervalInHours => _db.AutoGet(168);

        [UsedImplicitly]
        public int EnumerationMetricReportingIntervalInSeconds => _db.AutoGet(300);

        [UsedImplicitly]
        public bool EnableDeploymentService => _db.AutoGet(false);

        [UsedImplicitly]
        public int AppPerformanceAggregationIntervalInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public int AppPerformanceAggregationIntervalReportingCount => _db.AutoGet(5);

        /// <summary>
        /// Defaults to the shared empty array held in EmptyListOfStrings.
        /// </summary>
        [UsedImplicitly]
        public IEnumerable<string> DeprecatedMarketplaceIds =>
            _db.AutoGet<IEnumerable<string>>(EmptyListOfStrings);

        /// <summary>
        /// Used with LaunchAgentHost.RestartApp to prevent starting Amazon Photos with a crash log already in the directory, which causes an endless crash loop
        /// </summary>
        [UsedImplicitly]
        public int MaxCrashLogsToForceUploadOnStartup => _db.AutoGet(20);
        
        [UsedImplicitly]
        public bool EnableMqttTraceListener => _db.AutoGet(true);

        [UsedImplicitly]
        public string NotificationsEndpoint => _db.AutoGet("https://notifications.example/v1/desktop/notifications");

        [UsedImplicitly]
        public string CloudDriveDiscoveryUrl => _db.AutoGet("https://drive.amazonaws.com");

        /// <summary>
        /// The value contains a {0} placeholder, so it is a composite format template rather than a
        /// complete address.
        /// </summary>
        [UsedImplicitly]
        public string SignInPageUrlFormat => _db.AutoGet("https://www.{0}/ap/signin?");

        [UsedImplicitly]
        public string TokenServiceUrl => _db.AutoGet("https://api.amazon.com");

        [UsedImplicitly]
        public string SettingsCdnUrl => _db.AutoGet("https://settings-cdn.example");

        [UsedImplicitly]
        public string KillSwitchUrl => _db.AutoGet("https://killswitch.example");

        [UsedImplicitly]
        public string DownloadsUrl => _db.AutoGet("https://downloads.example");

        [UsedImplicitly]
        public string UpdatesUrl => _db.AutoGet("https://updates.example");

        [UsedImplicitly]
        public string InstallerUrl => _db.AutoGet("https://installer.example");

        [UsedImplicitly]
        public string DetLogsUrl => _db.AutoGet("https://det-logs.example");

        [UsedImplicitly]
        public string DeviceMetricsUrl => _db.AutoGet("https://device-metrics.example");

        [UsedImplicitly]
        public string CrashReportsUrl => _db.AutoGet("https://crashreports.example:8443");

        [UsedImplicitly]
        public string ReleaseNotesUrl => _db.AutoGet("https://releasenotes.example");

        [UsedImplicitly]
        public int DelighterPollingIntervalInMinutes => _db.AutoGet(30);

        [UsedImplicitly]
        public int DelighterNotificationForceDisplayCount => _db.AutoGet(6);

        [UsedImplicitly]
        public int ThisDayNotificationWelcomeTextFadeTimeInSeconds => _db.AutoGet(3);

        [UsedImplicitly]
        public int ThisDayNotificationScrollTimeInSeconds => _db.AutoGet(5);

        /// <summary>
        /// The default comes from Constants rather than being built here, so the quick-scan and
        /// deep-scan defaults are defined side by side.
        /// </summary>
        [UsedImplicitly]
        public IEnumerable<ChangeIndicator> QuickScanChangeIndicatorCombinations =>
            _db.AutoGet(Constants.DefaultQuickScanChangeIndicatorCombinations);

        [UsedImplicitly]
        public IEnumerable<ChangeIndicator> DeepScanChangeIndicatorCombinations =>
            _db.AutoGet(Constants.DefaultDeepScanChangeIndicatorCombinations);

        /// <summary>
        /// Used for deep scan in order to avoid have a larger than 3 minutes running query that would cause the SQLite busy time out exception
        /// </summary>
        [UsedImplicitly]
        public long DeepScanMd5CheckBatchSize => _db.AutoGet(10);

        /// <summary>
        /// Sixty seconds between deep-scan batches, used together with the batch size of 10 above.
        /// </summary>
        [UsedImplicitly]
        public int DeepScanMd5CheckBatchDelayInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public int MaxRetriesBeforeSyncRecordReset => _db.AutoGet(17);

        [UsedImplicitly]
        public int OversaturatedUploadQueueUpsellThresholdPercentage => _db.AutoGet(80);

        [UsedImplicitly]
        public bool UpsellWindowEnabled => _db.AutoGet(false);

        [UsedImplicitly]
        public bool UpsellEnabledInEuropeanUnion => _db.AutoGet(false);

        [UsedImplicitly]
        public bool UpsellEnabledInJapan => _db.AutoGet(false);

        [UsedImplicitly]
        public int HomeTabRecentUploadMaxThumbnailCount => _db.AutoGet(5);

        [UsedImplicitly]
        public int HomeTabRefreshTimeInSeconds => _db.AutoGet(60);

        [UsedImplicitly]
        public int HomeTabAggregationStatCycleTimeInSeconds => _db.AutoGet(10);

        [UsedImplicitly]
        public int HomeTabAggregationStatRefreshTimeInHours => _db.AutoGet(1);

        [UsedImplicitly]
        public int HomeTabMaxThingsStatsCount => _db.AutoGet(20);

        /// <summary>
        /// 10800 seconds is three hours.
        /// </summary>
        [UsedImplicitly]
        public int ExpireStoriesNotificationCacheInSeconds => _db.AutoGet(3 * 3600);

        [UsedImplicitly]
        public int DeleteThumbnailsInDays => _db.AutoGet(7);

        [UsedImplicitly]
        public int DeleteThisDayThumbnailsInDays => _db.AutoGet(1);

        /// <summary>
        /// Twice HomeTabRecentUploadMaxThumbnailCount, read when this property is read: 2 * 5 = 10
        /// by default, and the value follows any override of that count.
        /// </summary>
        [UsedImplicitly]
        public int MaxThumbnailsPathsForDeletionCount => _db.AutoGet(2 * HomeTabRecentUploadMaxThumbnailCount);

        [UsedImplicitly]
        public int TransferStateAutoRefreshInSeconds => _db.AutoGet(3);

        /// <summary>
        /// Recorded a default for the new FamilyFtue, which collapses the navigation menu on 1280x800 screensize but does not on higher dimensions.  This app setting will
        /// enable us to turn this setting to false while the e2e team is being created without doing an SPC, or, enable it on all screensizes for testing
        /// </summary>
        [UsedImplicitly]
        public bool DefaultShouldCollapseNavigationMenu => _db.AutoGet(false);

        [UsedImplicitly]
        public bool FeedbackCampaignsEnabled => _db.AutoGet(true);

        /// <summary>
        /// 86400 seconds is one day.
        /// </summary>
        [UsedImplicitly]
        public int BackupMetricsTimeInSeconds => _db.AutoGet(24 * 3600);

        /// <summary>
        /// The underscore is a digit separator; the value is twenty thousand.
        /// </summary>
        [UsedImplicitly]
        public int SyncItemsListSizeLimit => _db.AutoGet(20_000);

        [UsedImplicitly]
        public int ThisDayPhotoMaxThumbnailsPerBatch => _db.AutoGet(60);
        
        [UsedImplicitly]
        public int ThisDayPhotoMaxNodeIdsPerBatch => _db.AutoGet(200);

        /// <summary>
        /// A fixed 300 ms between part retries, with MultipartUploadMaxRetries defaulting to 3.
        /// </summary>
        [UsedImplicitly]
        public int MultipartUploadRetryFixedDelayInMilliseconds => _db.AutoGet(300);

        /// <summary>
        /// 50 MiB, matching the ResumableUploadsMinSizeInBytes and FileSizeThreshold defaults.
        /// </summary>
        [UsedImplicitly]
        public long MultipartUploadMinSizeInBytes => _db.AutoGet(50.Mebibytes());

        [UsedImplicitly]
        public int MultipartUploadMaxNumberOfConcurrentParts => _db.AutoGet(4);

        [UsedImplicitly]
        public int MultipartUploadMaxRetries => _db.AutoGet(3);

        [UsedImplicitly]
        public bool MultipartUploadSendCrashLog => _db.AutoGet(false);

        [UsedImplicitly]
        public int CheckProgressPollTimeInSeconds => _db.AutoGet(15);

        [UsedImplicitly]
        public int CheckProgressMinRetriesBeforeBackoff => _db.AutoGet(-1);

        [UsedImplicitly]
        public double CheckProgressBackoffFactor => _db.AutoGet(1);

        [UsedImplicitly]
        public double CheckProgressMinBackOffMilliseconds => _db.AutoGet(300);

        /// <summary>
        /// TimeSpan.FromMinutes(1).TotalMilliseconds is 60000, so the default back-off range runs
        /// from 300 to 60000 milliseconds.
        /// </summary>
        [UsedImplicitly]
        public double CheckProgressMaxBackOffMilliseconds => _db.AutoGet(TimeSpan.FromMinutes(1).TotalMilliseconds);

        /// <summary>
        /// A new empty Dictionary is allocated as the default on every read, unlike the shared
        /// empty array used for DeprecatedMarketplaceIds.
        /// </summary>
        [UsedImplicitly]
        public IDictionary<ContentType, int> UploadStrategyWeights => _db.AutoGet(new Dictionary<ContentType, int>());

        [UsedImplicitly]
        public string UploadStrategyType => _db.AutoGet("weighed");
    }
}
