/*
 * Defines nested enums whose members name events, counts, timings and failures, one enum per area:
 * app lifecycle, backup and sync scanning, uploads and downloads, the cloud service, push
 * notifications, startup, performance, crashes, workers, the updater and UI actions. The class
 * holds nothing but these enums and has no behaviour. Apart from the WebSocket close codes, every
 * enum takes implicit values counting up from zero in declared order. Inserting or reordering
 * members therefore renumbers those after them. Add new members at the end if any code stores or
 * compares the numbers.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Amazon.CloudDrive
{
   /// <summary>
   /// Excluded from code coverage figures; it contains only enum declarations.
   /// </summary>
   [ExcludeFromCodeCoverage]
   public static class HealthMetrics
   {
      /// <summary>
      /// None is declared first, so it has value 0 and is what an unset AccountStatus field holds.
      /// </summary>
      public enum AccountStatus
      {
         None,
         Active,
         DeleteInProgress,
         Error,
         Locked,
      }

      public enum AmazonAuth
      {
         GetUserProfileError,
      }

      public enum App
      {
         Launched,
         Exited,
      }

      /// <summary>
      /// Quick and deep scans each have ChangesDetected, ChangesIgnored and NoChanges.
      /// OutOfSyncContent exists only for the quick scan and Md5Mismatch only for the deep scan.
      /// </summary>
      public enum BackupFileChangeDetector
      {
         InvalidOrMissingIndicators,
         QuickScanChangesDetected,
         QuickScanChangesIgnored,
         QuickScanNoChanges,
         QuickScanOutOfSyncContent,
         DeepScanChangesDetected,
         DeepScanChangesIgnored,
         DeepScanNoChanges,
         DeepScanMd5Mismatch,
      }

      /// <summary>
      /// The on-device, auto-save and manual sources each have a TotalCount and a BackupCount
      /// member. BackupComplete stands apart from those pairs.
      /// </summary>
      public enum BackupMetrics
      {
         BackupComplete,
         TotalCountOnDevice,
         TotalCountAutoSave,
         TotalCountManual,
         BackupCountOnDevice,
         BackupCountAutoSave,
         BackupCountManual,
      }

      public enum BackupTab
      {
         DrillDown,
         FlatList,
      }

      /// <summary>
      /// The first members match Uploads, but Uploads inserts Skipped and ReAddSkippedRecords after
      /// Success. Later names therefore differ in value: Failure is 9 here and 10 in Uploads, and
      /// ZeroByteFileCount is 11 here and 17 there. Convert between the two by name, not by cast.
      /// </summary>
      public enum BackupUploads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         TimeSinceDiscoveredToUpload,
         Bps,
         Image,
         Video,
         Other,
         Success,
         Failure,
         Retries,
         ZeroByteFileCount,
         OverFiveGigaByteVideoFileCount
      }

      public enum CallToAction
      {
         StartBackup,
         RetryErrored,
      }

      public enum CloudDriveDatabase
      {
         GetChangesProcessRateInSeconds,
         GetChangesResponseReadError,
         GetChangesCheckpointSizeInBytes,
         GetChangesSecondsLastCompletion
      }

      public enum CloudDriveService
      {
         GetChanges,
         ListChildren,
         GetNodeIdForLocalId,
         Unavailable,
         Search,
         Aggregation,
         Request
      }

      /// <summary>
      /// Request members cover single requests and Retrieval members the whole retrieval.
      /// LocalContentFound, LocalContentNotFound and TotalRemainingNodes each come in a Sync and a
      /// Backup form.
      /// </summary>
      public enum CloudNodeUpdaterRetrieval
      {
         RetrievalStarted,
         RequestMade,
         RequestSuccess,
         RequestFailure,
         RetrievalSuccess,
         RetrievalFailure,
         RetrievalTimeInMilliseconds,
         SyncLocalContentFound,
         SyncLocalContentNotFound,
         BackupLocalContentFound,
         BackupLocalContentNotFound,
         NodeIdNotPresent,
         SyncTotalRemainingNodes,
         BackupTotalRemainingNodes,
         NodeTrashedOrPurged,
      }

      public enum CloudPicker
      {
         UserRefresh,
      }

      /// <summary>
      /// The band names cover whole percentages 0 to 100 with no gap or overlap. They run 0 to 10,
      /// then five-point steps up to 50, then 51 to 75 and 76 to 100.
      /// </summary>
      public enum CpuBand
      {
         Band0to10,
         Band11to15,
         Band16to20,
         Band21to25,
         Band26to30,
         Band31to35,
         Band36to40,
         Band41to45,
         Band46to50,
         Band51to75,
         Band76to100,
      }

      public enum Crash
      {
         App,
         Background,
         Foreground,
         Updater,
         Native,
         Transfer,
         MainClass,
         Operation,
         Timer,
         Registry,
         Intents,
         SuperSocket,
         NegativePerformance,
         Other,
         Auth,
         Database,
         MultipartUpload
      }

      public enum DetMetrics
      {
         UploadSuccess,
         UploadFailed,
         FileSinkRetentionExceeded,
      }

      public enum DownloadPicker
      {
         FolderStatsQueryTime,
      }

      /// <summary>
      /// Count, Bytes, TimeInMilliseconds and Bps are 0 to 3 here, as in SyncDownloads,
      /// SyncUploads, MultipartUploads and MultipartUploadPartUpload. In Uploads and BackupUploads,
      /// TimeSinceDiscoveredToUpload comes before Bps, so Bps is 4 there.
      /// </summary>
      public enum Downloads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         Bps,
         Image,
         Video,
         Other,
         Success,
         QueueCount,
         QueueBytes,
         QueueEmpty,
      }

      public enum DragDrop
      {
         PathsCount,
      }

      public enum DragStarted
      {
         PathsCount,
      }

      public enum ErrorWindow
      {
         Dismiss,
         Fix,
         ReAddSkippedRecords,
         RetryAll,
         Retry,
      }

      public enum Fatal
      {
         BackupUploadMaxRetriesExceeded,
         ManualUploadMaxRetriesExceeded,
         ManualDownloadMaxRetriesExceeded,
         RestartedTooManyTimes,
         WorkerCrash,
         RefreshAccessToken,
         CannotRetreiveGetEndpoints,
         LoginPageLoad,
         TooManyRequests,
         StreamFailure,
         BacktraceFailed,
         FailedToCreateDesktopShortcut,
         UnknownCompletingStatusReceived
      }

      public enum Failure
      {
         CloudUploadExceptionCreateFileResponseException,
         CloudUploadExceptionOverwriteFileResponseException,
         CloudUploadExceptionUploadFileResponseException
      }

      public enum HomeTab
      {
         Click,
      }

      public enum InstallerUrlHandler
      {
         Quit,
      }

      public enum MassDelete
      {
         Local,
         Cloud,
      }

      public enum MediaTypeComplete
      {
         PhotosComplete,
         VideosComplete,
         OtherComplete,
      }

      /// <summary>
      /// Lifetime buckets are named by duration, from under a minute to twelve hours or more.
      /// Neighbouring names share an edge, such as OneToTwoMinutes and TwoToFiveMinutes at two
      /// minutes. Whatever picks a bucket decides which side an exact edge lands on.
      /// </summary>
      public enum MqttLostConnectionLifetime
      {
         ZeroToOneMinute,
         OneToTwoMinutes,
         TwoToFiveMinutes,
         FiveToTwentyMinutes,
         TwentyToSixtyMinutes,
         OneToTwoHours,
         TwoToSixHours,
         SixToTwelveHours,
         TwelveOrMoreHours
      }

      public enum MqttPingResponse
      {
         Error,
      }

      /// <summary>
      /// Three named exception types, with Other for any exception type not listed.
      /// </summary>
      public enum MultipartUploadPartException
      {
         WebException,
         IOException,
         ObjectDisposedException,
         Other
      }

      public enum MultipartUploadPartUpload
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         Bps,
      }

      /// <summary>
      /// The name conflict and overwrite members also exist in ResumableUploads and SimpleUploads
      /// at other positions. NameConflictSkip is 14 here, 10 in ResumableUploads and 0 in
      /// SimpleUploads.
      /// </summary>
      public enum MultipartUploads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         Bps,
         Image,
         Video,
         Other,
         Completed,
         Expired,
         UploadCompleting,
         UploadFailed,
         ResumeCompleting,
         ResumeFailed,
         CompletingFailed,
         NameConflictSkip,
         NameConflictOverwrite,
         BackupUploadOverwrite
      }

      public enum Native
      {
         Win10ExplorerFailedToRestart,
         Win10ExplorerRestartTimeInSeconds,
         WinHardwareWatcherFailedToStart,
      }

      public enum NetworkAccessSource
      {
         NoneInDatabase,
         ForceLoad,
      }

      /// <summary>
      /// Shares names with ResumableUploads but not positions: AbortingRetryLater is 1 here and 2
      /// there.
      /// </summary>
      public enum NodePendingCreation
      {
         RetryLater,
         AbortingRetryLater,
      }

      /// <summary>
      /// The three InvalidSyncFolderOn members split an invalid sync folder by drive kind: system,
      /// external or unknown.
      /// </summary>
      public enum Onboarding
      {
         FolderSelectionOpened,
         DifferentSyncFolderChosen,
         SyncFolderConflict,
         NonDefaultSyncFolderChosen,
         InvalidSyncFolderOnSystemDrive,
         InvalidSyncFolderOnExternalDrive,
         InvalidSyncFolderOnUnknownDrive,
      }

      public enum OneTimeBackups
      {
         EnumerationTime,
         FilesEnumerated,
         EnumerationEmpty,
      }

      /// <summary>
      /// Process figures come in Average and Max pairs. CPU time appears in both absolute and
      /// normalized forms, and memory is in MB as named. The members after WorkingSetMBMax are
      /// single timings and a speed, followed by CreateCounterError.
      /// </summary>
      public enum Performance
      {
         AbsoluteCpuTimePercentageAverage,
         AbsoluteCpuTimePercentageMax,
         NormalizedCpuTimePercentageAverage,
         NormalizedCpuTimePercentageMax,
         HandleCountAverage,
         HandleCountMax,
         ThreadCountAverage,
         ThreadCountMax,
         PrivateMBAverage,
         PrivateMBMax,
         VirtualMBAverage,
         VirtualMBMax,
         WorkingSetMBAverage,
         WorkingSetMBMax,
         StartupTaskManagerTime,
         DatabaseInitTime,
         DatabaseMaintenanceTime,
         FileSystemWalkingSpeed,
         CreateCounterError,
      }

      public enum Preferences
      {
         ExcludeNewCloudFolders,
         SyncNewCloudFolders,
      }

      public enum PushNotificationError
      {
         RegisterFailed,
         ConnectFailed,
         SubscribeFailed,
      }

      public enum PushNotifications
      {
         Register,
         Connected,
         FailedToReconnect,
         Disconnected,
         UnknownMessage,
         GetChanges,
         GetLogs,
         GetReport
      }

      public enum Reliability
      {
         Sync,
      }

      public enum ResumableUploads
      {
         RetryLater,
         Completing,
         AbortingRetryLater,
         AbortingCompleting,
         Completed,
         Failed,
         Expired,
         ZeroByteFileTotalRequests,
         OverFiveGigaByteVideoFileTotalRequests,
         BackupUploadOverwrite,
         NameConflictSkip,
         NameConflictOverwrite,
      }

      /// <summary>
      /// Values are the WebSocket close status codes of RFC 6455, so a received numeric code can be
      /// cast straight to this enum. Declaration order does not matter because every value is
      /// explicit. An integer with no member here, such as 1006, still casts without error to an
      /// unnamed value that Enum.IsDefined rejects. NoStatusCode (1005) marks a close that carried
      /// no code and is not itself sent in a close frame.
      /// </summary>
      public enum Rfc6455CloseStatusCode
      {
         NormalClosure = 1000,
         GoingAway = 1001,
         ProtocolError = 1002,
         NotAcceptableData = 1003,
         TooLargeFrame = 1009,
         InvalidUTF8 = 1007,
         ViolatePolicy = 1008,
         ExtensionNotMatch = 1010,
         UnexpectedCondition = 1011,
         NoStatusCode = 1005
      }

      public enum Schedules
      {
         EnumerationTime,
         DeepEnumerationTime,
         DeduplicationSelected,
         BackupScanStarted,
         BackupDeepScanStarted,
         BackupRecordCreated,
         FilesScanned,
         BackupScanEmpty
      }

      public enum Session
      {
         Ping,
         PushChanges,
         PollChanges,
         DedupedPing,
         GetChangesStuck,
      }

      public enum SimpleUploads
      {
         NameConflictSkip,
         NameConflictOverwrite,
         BackupUploadOverwrite,
      }

      /// <summary>
      /// Boot timings split into cold and warm. The GetChanges timings split further by hard drive
      /// and memory, and all of these are in seconds as their names state.
      /// </summary>
      public enum Startup
      {
         ColdBootInSeconds,
         ColdBootGetChangesInSeconds,
         WarmBootInSeconds,
         WarmBootGetChangesInSeconds,
         HarddriveColdBootGetChangesInSeconds,
         HarddriveWarmBootGetChangesInSeconds,
         MemoryColdBootGetChangesInSeconds,
         MemoryWarmBootGetChangesInSeconds,
         StartOnStartup,
         UpdateDesktopShortcut,
         LoginSuccess,
         SignOut
      }

      public enum SyncDownloads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         Bps,
         Image,
         Video,
         Other,
      }

      /// <summary>
      /// QueueCount, QueueBytes and QueueEmpty also appear in Downloads and Uploads. QueueCount is
      /// 2 here, 8 in Downloads and 13 in Uploads, so match these by name.
      /// </summary>
      public enum SyncEngine
      {
         FallbackToCreateUpdateDelete,
         SkippingOperationAsParentFolderMissing,
         QueueCount,
         QueueBytes,
         QueueEmpty,
         AvailableNodeInTrash,
         ParentPathNotSynced,
         FileRetrying,
         FolderRetrying,
         DeletingCloudFolderWithUnselectedChildren,
         RecordOutsideSyncFolder
      }

      public enum SyncUploads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         Bps,
         Image,
         Video,
         Other,
         ZeroByteFileCount,
         OverFiveGigaByteVideoFileCount
      }

      public enum ThisDayView
      {
         ViewOpened,
         CountOfThumbnailRequestSuccess,
         CountOfThumbnailRequestFailure,
         CountOfNodeIdRequestFailure,
         CountOfThumbnailsSelected,
         PhotoCollectionNavigateButtonClicked,
         SwitchCollectionButtonClicked,
         EvaluateJavaScriptError,
         PhotoCollectionNavigateKeyboardClicked
      }

      public enum ThisDayWidget
      {
         MissingThumbnailImage,
         BadThumbnailImage,
         NoValidMetadata,
      }

      public enum ThisDayWorker
      {
         SourceWeb,
         SourceCache,
         EmptyCollection,
      }

      public enum Thumbnails
      {
         Cover,
         Thumbnail,
      }

      /// <summary>
      /// Uploads, downloads and upload parts each have a ReadTimeout and a SlowConnection member.
      /// SyncQueueTimeout is the only entry for the sync queue.
      /// </summary>
      public enum Timeout
      {
         UploadReadTimeout,
         UploadSlowConnection,
         DownloadReadTimeout,
         DownloadSlowConnection,
         SyncQueueTimeout,
         UploadPartReadTimeout,
         UploadPartSlowConnection,
      }

      public enum UniqueConstraintViolation
      {
         Encountered,
         AttemptedFix,
      }

      public enum Updater
      {
         UpdateFound,
         Downloading,
         Started,
         Failed,
         CertificateInvalid,
         InstallerDownloadFailedTimeout,
         InstallerDownloadFailedSlowConnection,
         InstallerNotFound,
         CustomerEligible,
         CustomerIneligible,
         UpdateNotificationClicked,
         UserDeclinedUac,
         AppFailedToTerminate,
         FailedToLaunchInstaller,
      }

      /// <summary>
      /// The only enum here marked with WindowedMetric, which is given 60.
      /// </summary>
      [WindowedMetric(60)]
      public enum UploadRestarted
      {
         Processing,
         Retrying,
         Completing,
         Completed,
         Reupdate,
         Errored,
         IgnoredPossibleConflict,
         SchedulePaused,
      }

      public enum Uploads
      {
         Count,
         Bytes,
         TimeInMilliseconds,
         TimeSinceDiscoveredToUpload,
         Bps,
         Image,
         Video,
         Other,
         Success,
         Skipped,
         Failure,
         ReAddSkippedRecords,
         Retries,
         QueueCount,
         QueueBytes,
         QueueEmpty,
         Resumed,
         ZeroByteFileCount,
         OverFiveGigaByteVideoFileCount
      }

      public enum UrlRouter
      {
         Errored,
         HandlerNotFound,
         EventNotFound,
         BadRequest,
         Success,
      }

      public enum WindowOpened
      {
         About,
         Login,
         Campaign,
         Onboarding,
         Preferences,
         ReleaseNotes,
         StatusScreen,
         StatusPopup,
         SelectiveSync,
         BackupConfig,
         Activity,
         AlbumPicker,
         CloudPicker,
         AutoConnect,
         UpsellWindow,
         Ftue,
         ErrorWindow,
      }

      /// <summary>
      /// Lists the same 25 workers as WorkerRestartedTooManyTimes but in a different order.
      /// SyncReconciliation is 18 here and 9 there, and CrashReporter through FileScanner are each
      /// one lower here. Map between the two by name; a cast would pick the wrong worker.
      /// </summary>
      public enum WorkerCrash
      {
         FeedbackCampaignSettings,
         ScheduleService,
         ScheduleWatcher,
         Sync,
         ManualDownloader,
         ManualUploader,
         EventService,
         CloudDriveGetChanges,
         CloudDriveAccountRefresh,
         CrashReporter,
         AppUpdater,
         AppKillSwitch,
         AppSettings,
         AccessToken,
         SyncWatcher,
         NamedPipeServer,
         PushNotification,
         FileScanner,
         SyncReconciliation,
         Performance,
         MarketplaceDeprecation,
         ThisDay,
         Thumbnail,
         BackupMetrics,
         CheckProgress
      }

      public enum WorkerRestartedTooManyTimes
      {
         FeedbackCampaignSettings,
         ScheduleService,
         ScheduleWatcher,
         Sync,
         ManualDownloader,
         ManualUploader,
         EventService,
         CloudDriveGetChanges,
         CloudDriveAccountRefresh,
         SyncReconciliation,
         CrashReporter,
         AppUpdater,
         AppKillSwitch,
         AppSettings,
         AccessToken,
         SyncWatcher,
         NamedPipeServer,
         PushNotification,
         FileScanner,
         Performance,
         MarketplaceDeprecation,
         ThisDay,
         Thumbnail,
         BackupMetrics,
         CheckProgress
      }
   }
}
