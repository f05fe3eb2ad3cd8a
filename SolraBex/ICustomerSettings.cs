/*
 * Holds per-customer preferences and remembered state, all read-write: device naming, notification
 * and hidden-file options, transfer rates and queue counts, proxy configuration, backup display
 * and interval, content filter, dedupe and badging flags, cached This Day and Stories
 * notifications, and timestamps of past prompts and metrics. Changed emits ICustomerSettings
 * values.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive
{
    public interface ICustomerSettings
    {
        string DeviceName { get; set; }
        string DeviceSourceId { get; set; }

        [Obsolete("Use IAppSyncFolder.Path instead of directly calling the customer setting.")]
        string SyncPath { get; set; }

        bool ShowNotifications { get; set; }
        bool ExcludeHiddenFilesAndFolders { get; set; }
        bool NotificationIconInfoNotificationShown { get; set; }
        /// <summary>
        /// IAppSettings declares Min and Max bounds named for these rates and queue counts, but
        /// these setters accept any int.
        /// </summary>
        int DownloadTransferKiloBytesPerSecond { get; set; }
        int UploadTransferKiloBytesPerSecond { get; set; }
        int DownloadQueues { get; set; }

        int UploadQueues { get; set; }
        bool ExcludeNewCloudFolders { get; set; }
        AppMode AppMode { get; set; }
        int OnboardingVersion { get; set; }
        ProxySettingsType ProxySettingsType { get; set; }
        string ProxyServer { get; set; }
        /// <summary>
        /// Nullable, so null stands for no port, unlike ProxyServer, which is a reference type.
        /// </summary>
        int? ProxyPort { get; set; }
        IObservable<ICustomerSettings> Changed { get; }
        int ReleaseNotesVersion { get; set; }
        BackupItemsDisplayMode BackupItemsDisplayMode { get; set; }
        bool EnableAutoConnect { get; set; }
        string BackupItemInterval { get; set; }
        ContentFilter ContentFilter { get; set; }
        bool EnableDeduplicationForPhotosAndVideos { get; set; }
        bool EnableNotificationBadging { get; set; }
        bool IsGetChangesInStuckState { get; set; }
        bool FilterOutPotentialDuplicatesFromApplePhotosLibrary { get; set; }
        bool HasCustomerSeenApplePhotosDuplicatesPrompt { get; set; }

        /// <summary>
        /// These timestamps are nullable DateTimeOffset values, so null means no time is recorded.
        /// </summary>
        DateTimeOffset? LastShownOverQuotaNotificationTime { get; set; }

        DateTimeOffset? DelighterTrackingTime { get; set; }

        DateTimeOffset? LastShownDelighterTime { get; set; }

        DateTimeOffset? LastSentBackupMetrics { get; set; }

        int DelighterNotificationCount { get; set; }

        ThisDayNotification CachedThisDayNotification { get; set; }

        StoriesNotification CachedStoriesNotification { get; set; }

        /// <summary>
        /// Both dictionaries are replaced as a whole through their setters.
        /// </summary>
        IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers { get; set; }

        IDictionary<AccountFeatureName, AccountFeatureState> AccountFeatures { get; set; }

        bool HasBackfilledHiddenNodes { get; set; }

        int FtueVersion { get; set; }

        /// <summary>
        /// Nullable, unlike the bool IAppSettings.DefaultShouldCollapseNavigationMenu, which has
        /// the same base name.
        /// </summary>
        bool? ShouldCollapseNavigationMenu { get; set; }
    }
}
