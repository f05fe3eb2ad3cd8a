/*
 * Declares the read-only tuning values the client reads: poll intervals, timeouts, retry counts,
 * backoff factors, queue limits, buffer and size thresholds, feature flags and service URLs. Every
 * member is get-only, so consumers cannot change settings through this contract. Units are carried
 * only in member names. The interface sets no ranges and does not check Min and Max pairs against
 * each other. Byte sizes use long so they can exceed the int range, and factors and per-core
 * ratios use double.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive
{
    public interface IAppSettings
    {
        /// <summary>
        /// Integers in this first group carry their unit only in the member name, and nothing here
        /// restricts them to positive values.
        /// </summary>
        int AutoSaveSchedulePollIntervalInSeconds { get; }
        int ScheduleWorkerMaxEnumeratingThreads { get; }
        int DatabaseWriteLockTimeoutInSeconds { get; }
        int DatabaseOptimizeIntervalInSeconds { get; }
        int SyncPollIntervalInSeconds { get; }
        int SyncMaxQueues { get; }
        int FileStreamUploadBuffer { get; }
        int FileStreamDownloadBuffer { get; }
        int FolderStatusUpdateIntervalInSeconds { get; }
        /// <summary>
        /// These four members relate to one another: a long Max and Min byte count, a double factor
        /// named for system memory use, and a long byte value. No rule defining how the factor and
        /// bounds produce the fourth value is given here.
        /// </summary>
        long CloudDriveGetChangesDatabaseMaxBytesStoredInMemory { get; }
        long CloudDriveGetChangesDatabaseMinBytesStoredInMemory { get; }
        double CloudDriveGetChangeDatabaseSystemMemoryUsageFactor { get; }
        long CloudDriveGetChangesDatabaseBytesStoredInMemory { get; }
        /// <summary>
        /// Long because a size in bytes can pass int's 2,147,483,647 limit, roughly 2 GiB.
        /// </summary>
        long CloudDriveGetChangesCheckpointMaxSizeInBytes { get; }
        int CloudDriveAccountRefreshTimeInSeconds { get; }
        int CloudDriveEndpointsCacheAgeInSeconds { get; }
        /// <summary>
        /// Retry count and wait between retries sit beside the cache age above; all three are plain
        /// integers with no bounds here.
        /// </summary>
        int CloudDriveEndpointsRetries { get; }
        int CloudDriveEndpointsBetweenRetriesInSeconds { get; }
        int CloudDriveGetChangesTimeInSeconds { get; }
        int CloudDriveGetChangesPushEnabledTimeInSeconds { get; }
        int CloudDriveGetChangesPushDisabledTimeInSeconds { get; }
        int CloudDriveServiceDownloadNetworkBuffer { get; }
        /// <summary>
        /// A timeout, a minimum transfer rate and a count of consecutive slow events sit together
        /// for downloads, mirrored below for uploads. No rule combining them is defined in this
        /// contract.
        /// </summary>
        int CloudDriveServiceDownloadTimeoutInSeconds { get; }
        int CloudDriveServiceDownloadMinTransferBytesPerSecond { get; }
        int MaxConsecutiveSlowDownloadEvents { get; }
        int CloudDriveServiceGetChangesLimitSize { get; }
        /// <summary>
        /// Max backoff, a double factor and a retry count form one retry policy. The same trio
        /// recurs for the Panda and Notifications groups, and each copy is configured separately.
        /// </summary>
        int CloudDriveServiceMaxBackOffInSeconds { get; }
        double CloudDriveServiceBackOffFactor { get; }
        int CloudDriveServiceRetries { get; }
        int CloudDriveServiceUploadNetworkBuffer { get; }
        int CloudDriveServiceUploadTimeoutInSeconds { get; }
        int CloudDriveServiceUploadMinTransferBytesPerSecond { get; }
        int MaxConsecutiveSlowUploadEvents { get; }
        int CloudDriveServiceUploadMaxRetries { get; }
        /// <summary>
        /// The only member typed as TimeSpan rather than an integer with a unit in its name, so
        /// readers need no unit conversion.
        /// </summary>
        System.TimeSpan MonitorTransferMetricsBuffer { get; }
        int SendCrashLogsTimeInSeconds { get; }
        int CloudDriveNetworkTimeoutInSeconds { get; }
        int FolderScannerRescanIntervalInSeconds { get; }
        int BackupScannerCheckIntervalInHours { get; }
        int BackupScanIntervalInHours { get; }
        int BackupDeepScanIntervalInHours { get; }
        int NonBusinessHoursOffsetInHours { get; }
        int FileScannerMaxQueues { get; }
        int SyncReconciliationPollIntervalInSeconds { get; }
        int FileScannerPollIntervalInSeconds { get; }
        int PandaServiceMaxBackOffInSeconds { get; }
        double PandaServiceBackOffFactor { get; }
        int PandaServiceRetries { get; }
        int PandaNetworkTimeoutInSeconds { get; }
        int AccessTokenTimeBetweenRetriesInSeconds { get; }
        int AccessTokenMaxRetries { get; }
        int FileSystemDatabaseMaxInsertSize { get; }
        int KillMessageShowTimeInSeconds { get; }
        int NetworkAvailabilityCheckTimeInSeconds { get; }
        int NetworkThrottlingMaxSleepTimeInSeconds { get; }
        int NetworkThrottlingMaxUploadTransferKiloBytesPerSecond { get; }
        int NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond { get; }
        int DisconnectedNetworkAvailabilityCheckTimeInSeconds { get; }
        int WorkerManagerCleanupTimeInSeconds { get; }
        int WorkerMaxRestarts { get; }
        int WorkerMaxRestartsWindowInSeconds { get; }
        /// <summary>
        /// Min and Max bounds named for the customer's download queue count, a flag named for
        /// ignoring that customer value, and the app's own max and default counts.
        /// ICustomerSettings has a settable DownloadQueues, but nothing here applies these bounds
        /// to it.
        /// </summary>
        int CustomerSettingsMaxSupportedDownloadQueues { get; }
        int CustomerSettingsMinSupportedDownloadQueues { get; }
        bool IgnoreCustomerSettingsDownloadQueuesSetting { get; }
        int DownloadMaxQueues { get; }
        int DownloadQueues { get; }
        int DownloadDelayInSeconds { get; }
        /// <summary>
        /// A long minimum part size and an int maximum part count. Together they limit how a
        /// parallel download may be split, though the splitting itself is not defined here.
        /// </summary>
        long ParallelDownloadMinPartSizeInBytes { get; }
        int ParallelDownloadMaxParts { get; }
        int ManualDownloadMaxRetries { get; }
        int ManualDownloadPollIntervalInSeconds { get; }
        int ManualDownloadQueueTimeoutInSeconds { get; }
        /// <summary>
        /// Mirrors the download queue group for uploads, with the same lack of enforced ordering
        /// between Min and Max.
        /// </summary>
        int CustomerSettingsMaxSupportedUploadQueues { get; }
        int CustomerSettingsMinSupportedUploadQueues { get; }
        bool IgnoreCustomerSettingsUploadQueuesSetting { get; }
        int UploadMaxQueues { get; }
        int UploadQueues { get; }
        int UploadDelayInSeconds { get; }
        int ManualUploadMaxRetries { get; }
        int ManualUploadPollIntervalInSeconds { get; }
        int ManualUploadQueueTimeoutInSeconds { get; }
        int SyncEngineQueueTimeoutInSeconds { get; }
        int TransferMetricsMetricsMaxCount { get; }
        int TransferMetricsMaxWindowInSeconds { get; }
        /// <summary>
        /// Long, so a maximum file size above about 2 GiB can be expressed.
        /// </summary>
        long CloudDriveServiceUploadMaxFileSizeInBytes { get; }
        int ServiceAvailabilityCheckTimeInSeconds { get; }
        int ServiceUnavailabilityCheckTimeInSeconds { get; }
        int SessionPingTimeInSeconds { get; }
        int SettingsRefreshTimeInSeconds { get; }
        int DefaultAutoUpdateAfterTimeInSeconds { get; }
        int NotifyOverQuotaAfterTimeInSeconds { get; }
        /// <summary>
        /// The per-core members are doubles so fractional ratios can be given. The connection and
        /// service point members that follow are plain int caps.
        /// </summary>
        double MaxNumberOfQueuesPerProcessorCore { get; }
        double MaxNumberOfNetworkConnectionsPerProcessorCore { get; }
        int MaxNumberOfConcurrentNetworkConnections { get; }
        int MaxNumberOfServicePoints { get; }
        int MaxIdleTimeOfServicePointsInMilliseconds { get; }
        int StatusWindowStatisticsRefreshTimeInSeconds { get; }
        /// <summary>
        /// A long size threshold and a bool flag head the resumable upload group. The retry-later
        /// and completing times that follow are integer seconds.
        /// </summary>
        long ResumableUploadsMinSizeInBytes { get; }
        bool ResumableUploadsEnabled { get; }
        int ResumableMaxRetryLaterTimeInSeconeds { get; }
        int ResumableMaxCompletingTimeInSeconds { get; }
        int SendPmetLogsTimeInSeconds { get; }
        int SendBusinessMetricsTimeInSeconds { get; }
        int SendUserLogsTimeInSeconds { get; }
        int DeleteCrashLogsTimeInSeconds { get; }
        int WorkerRunLoopCheckInSeconds { get; }
        /// <summary>
        /// Min, default and max bandwidth rates for customer throttling. No Min ≤ default ≤ Max
        /// ordering is enforced here.
        /// </summary>
        int CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond { get; }
        int CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled { get; }
        int CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond { get; }
        /// <summary>
        /// Version limits are plain strings, so parsing and comparison are left to whoever reads
        /// them.
        /// </summary>
        string MinimumSupportedWindowsVersion { get; }
        string MinimumSupportedMacVersion { get; }
        int CampaignWindowTimeoutInSeconds { get; }
        int CloudDriveScannerRescanIntervalInSeconds { get; }
        int NotificationsNetworkTimeoutInSeconds { get; }
        int NotificationsRequestTimeoutInSeconds { get; }
        int NotificationsMaxBackOffInSeconds { get; }
        double NotificationsBackOffFactor { get; }
        int NotificationsRetries { get; }
        int NotificationsConnectionRefreshTimeInSeconds { get; }
        bool PushNotificationsEnabled { get; }
        int CloudDriveGetChangesNotificationThrottleInSeconds { get; }
        int FileSyncSelectionCacheInvalidationInSeconds { get; }
        bool NotificationsUseScopedAuthentication { get; }
        int PushChangesServiceDedupeWindowInSeconds { get; }
        /// <summary>
        /// Each backoff group has Min and Max seconds, a double factor and a minimum retry count.
        /// Sync operations, resumable completion for sync and for manual upload, and pending nodes
        /// are tuned independently.
        /// </summary>
        int SyncEngineOperationMaxBackOffInSeconds { get; }
        int SyncEngineOperationMinBackOffInSeconds { get; }
        double SyncEngineOperationBackOffFactor { get; }
        int SyncEngineOperationMinRetriesBeforeBackOff { get; }
        int ResumableCompletionSyncMaxBackOffInSeconds { get; }
        int ResumableCompletionSyncMinBackOffInSeconds { get; }
        int ResumableCompletionManualUploadMaxBackOffInSeconds { get; }
        int ResumableCompletionManualUploadMinBackOffInSeconds { get; }
        double ResumableCompletionBackOffFactor { get; }
        int ResumableCompletionMinRetriesBeforeBackOff { get; }
        /// <summary>
        /// The only member of the resumable completion group that bounds a total wait rather than a
        /// single delay.
        /// </summary>
        int ResumableCompletionMaxTotalWaitTimeInSeconds { get; }
        int MassDeletesNotificationWindowInSeconds { get; }
        int MassDeletesThresholdForCurrentWindow { get; }
        int WaitTimeBetweenMassDeletesNotificationsInSeconds { get; }
        int FilesSyncRecordCacheMemoryLimitInMegaBytes { get; }
        /// <summary>
        /// Unlike the numeric intervals nearby, this interval is a string, so its text format is
        /// set by the implementation and its readers.
        /// </summary>
        string FilesSyncRecordCachePollingIntervalToEnforceMemoryLimit { get; }
        /// <summary>
        /// Long seconds for a sliding expiration, paired with a memory limit in megabytes above.
        /// </summary>
        long FilesSyncRecordCacheItemSlidingExpirationTimeInSeconds { get; }
        int NotifyForUpdateInSeconds { get; }
        int BackupWatcherPollIntervalInSeconds { get; }
        /// <summary>
        /// Each default comes as an onboarding and post-onboarding pair: dedupe flags,
        /// ContentFilter values and IntervalOption values.
        /// </summary>
        bool DefaultOnboardingDedupeChecked { get; }
        bool DefaultPostOnboardingDedupeChecked { get; }
        ContentFilter DefaultOnboardingContentFilter { get; }
        ContentFilter DefaultPostOnboardingContentFilter { get; }
        IntervalOption DefaultOnboardingIntervalOption { get; }
        IntervalOption DefaultPostOnboardingIntervalOption { get; }
        int PendingNodeNeedsCompletionMinRetriesBeforeBackoff { get; }
        int PendingNodeNeedsCompletionMinBackoffInSeconds { get; }
        int PendingNodeNeedsCompletionMaxBackoffInSeconds { get; }
        double PendingNodeNeedsCompletionBackoffFactor { get; }
        int PendingNodeNeedsCompletionAbortRetryInSeconds { get; }
        double LowPriorityUploadDistributionFactor { get; }
        long FileSizeThreshold { get; }
        int UploadRecordsCacheMaxSize { get; }
        int MetricsMaxRetainFileCount { get; }
        int MaxMetricEntriesPerBatch { get; }
        long MaxMetricBatchFileSizeInBytes { get; }
        int MaxMetricBatchOpenTimeInMinutes { get; }
        int MinMetricBatchUploadIntervalInSeconds { get; }
        int MaxMetricBatchExpirationTimeInDays { get; }
        /// <summary>
        /// Both the percent and the byte form of the near-quota value are doubles.
        /// </summary>
        double NearQuotaValueInPercent { get; }
        double NearQuotaValueInBytes { get; }
        bool EnableRebrandWelcomeView { get; }
        bool EnableBacktrace { get; }
        int EnumerationMetricReportingIntervalInSeconds { get; }
        bool EnableReupdate { get; }
        int ReupdateIntervalInHours { get; }
        bool EnableDeploymentService { get; }
        int AppPerformanceAggregationIntervalInSeconds { get; }
        int AppPerformanceAggregationIntervalReportingCount { get; }
        /// <summary>
        /// Exposed as IEnumerable, so it offers no count or indexer, and readers must enumerate it.
        /// </summary>
        IEnumerable<string> DeprecatedMarketplaceIds { get; }
        int MaxCrashLogsToForceUploadOnStartup { get; }
        bool EnableMqttTraceListener { get; }
        /// <summary>
        /// Endpoints and URLs are typed as plain strings, not Uri, so nothing here validates their
        /// form.
        /// </summary>
        string NotificationsEndpoint { get; }
        string CloudDriveDiscoveryUrl { get; }
        string SignInPageUrlFormat { get; }
        string TokenServiceUrl { get; }
        string SettingsCdnUrl { get; }
        string KillSwitchUrl { get; }
        string DownloadsUrl { get; }
        string UpdatesUrl { get; }
        string InstallerUrl { get; }
        string DetLogsUrl { get; }
        string DeviceMetricsUrl { get; }
        string CrashReportsUrl { get; }
        string ReleaseNotesUrl { get; }
        int DelighterPollingIntervalInMinutes { get; }
        int DelighterNotificationForceDisplayCount { get; }
        int ThisDayNotificationWelcomeTextFadeTimeInSeconds { get; }
        int ThisDayNotificationScrollTimeInSeconds { get; }
        /// <summary>
        /// Two separate sequences of ChangeIndicator values, one for quick scans and one for deep
        /// scans.
        /// </summary>
        IEnumerable<ChangeIndicator> QuickScanChangeIndicatorCombinations { get; }
        IEnumerable<ChangeIndicator> DeepScanChangeIndicatorCombinations { get; }
        /// <summary>
        /// A long batch size and an integer delay between batches for deep-scan MD5 checks.
        /// </summary>
        long DeepScanMd5CheckBatchSize { get; }
        int DeepScanMd5CheckBatchDelayInSeconds { get; }
        int MaxRetriesBeforeSyncRecordReset { get; }
        int OversaturatedUploadQueueUpsellThresholdPercentage { get; }
        bool UpsellWindowEnabled { get; }
        bool UpsellEnabledInEuropeanUnion { get; }
        bool UpsellEnabledInJapan { get; }
        int HomeTabRefreshTimeInSeconds { get; }
        int HomeTabRecentUploadMaxThumbnailCount { get; }
        int HomeTabAggregationStatCycleTimeInSeconds { get; }
        int HomeTabAggregationStatRefreshTimeInHours { get; }
        int HomeTabMaxThingsStatsCount { get; }
        int ExpireStoriesNotificationCacheInSeconds { get; }
        int DeleteThumbnailsInDays { get; }
        int DeleteThisDayThumbnailsInDays { get; }
        int MaxThumbnailsPathsForDeletionCount { get; }
        int CloudPickerNodeSizingTimeoutInMilliseconds { get; }
        int TransferStateAutoRefreshInSeconds { get; }
        bool DefaultShouldCollapseNavigationMenu { get; }
        bool FeedbackCampaignsEnabled { get; }
        int BackupMetricsTimeInSeconds { get; }
        int SyncItemsListSizeLimit { get; }
        int ThisDayPhotoMaxThumbnailsPerBatch { get; }
        int ThisDayPhotoMaxNodeIdsPerBatch { get; }
        int MultipartUploadRetryFixedDelayInMilliseconds { get; }
        long MultipartUploadMinSizeInBytes { get; }
        int MultipartUploadMaxNumberOfConcurrentParts { get; }
        int MultipartUploadMaxRetries { get; }
        bool MultipartUploadSendCrashLog { get; }
        int CheckProgressPollTimeInSeconds { get; }
        int CheckProgressMinRetriesBeforeBackoff { get; }
        double CheckProgressBackoffFactor { get; }
        double CheckProgressMinBackOffMilliseconds { get; }
        double CheckProgressMaxBackOffMilliseconds { get; }
        /// <summary>
        /// An integer weight per ContentType key. The contract does not require an entry for every
        /// enum member, so a key can be absent.
        /// </summary>
        IDictionary<ContentType, int> UploadStrategyWeights { get; }
        /// <summary>
        /// The strategy is selected by a string name rather than an enum, so unknown names are not
        /// caught at compile time.
        /// </summary>
        string UploadStrategyType { get; }
    }
}
