/*
 * Stores per-customer preferences in the settings database, with a fixed or app-settings default
 * for each property that has nothing stored. Most setters first read the current value through the
 * property's own getter and skip the write when it already matches. Bandwidth, queue and
 * onboarding-version values are clamped by CheckMinMax when read, so a stored value outside its
 * bounds is corrected on the way out, not rejected on the way in. The constructor hands the
 * database to the base class's watcher, and each watcher notification is pushed to Changed
 * subscribers before the base handling runs.
 */
using System;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    public class CustomerSettings : ReloadSettingsOnChange, ICustomerSettings, IDisposable
    {
        private readonly IAppSettings _appSettings;
        private readonly ISettingsDatabase _db;
        /// <summary>
        /// Fed only by WatcherChangedAction and exposed as a plain IObservable through Changed, so
        /// outside code can subscribe but cannot publish.
        /// </summary>
        private readonly Subject<ICustomerSettings> _changed;

        /// <summary>
        /// The stored ReleaseNotesVersion and FtueVersion read as 0 when nothing is stored, which
        /// is below both of these constants.
        /// </summary>
        public const int CurrentReleaseNotesVersion = 11;
        public const int CurrentFtueVersion = 1;
        public const string SettingsFile = "settings.json";
        /// <summary>
        /// AppMode reads this value when nothing has been stored for it.
        /// </summary>
        public static readonly AppMode DefaultAppMode = AppMode.Backup;

        public CustomerSettings(ISettingsDatabase db, IAppSettings appSettings)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));

            _changed = new Subject<ICustomerSettings>();

            // _changed is created before the watcher is set up, so it already exists whenever
            // WatcherChangedAction runs.
            SetupWatcher(_db);
        }

        public IObservable<ICustomerSettings> Changed => _changed;

        public string DeviceName
        {
            // Falls back to the machine name when nothing is stored.
            get { return _db.AutoGet(System.Environment.MachineName); }
            set
            {
                // The comparison uses the getter, so assigning the machine name while nothing is
                // stored writes nothing and the value still tracks the machine name.
                if (DeviceName != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string? DeviceSourceId
        {
            get { return _db.AutoGet<string?>(null); }
            set
            {
                if (DeviceSourceId != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string SyncPath
        {
            get
            {
                // Null or empty both count as not provided, so the getter throws
                // CustomerSettingNotProvidedException; callers must set a path before reading one.
                var value = _db.AutoGet<string?>(null);

                if (!string.IsNullOrEmpty(value))
                {
                    return value!;
                }

                throw new CustomerSettingNotProvidedException(nameof(SyncPath));
            }
            set
            {
                // Compares against the raw stored value rather than the SyncPath getter, because
                // that getter would throw when no path is stored yet.
                if (_db.AutoGet<string?>(null) != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ExcludeHiddenFilesAndFolders
        {
            get { return _db.AutoGet(true); }
            set
            {
                if (ExcludeHiddenFilesAndFolders != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ShowNotifications
        {
            get { return _db.AutoGet(true); }
            set
            {
                if (ShowNotifications != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool OnboardingComplete
        {
            get { return _db.AutoGet(false); }
            set
            {
                if (OnboardingComplete != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool NotificationIconInfoNotificationShown
        {
            get { return _db.AutoGet(false); }
            set
            {
                if (NotificationIconInfoNotificationShown != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int DownloadTransferKiloBytesPerSecond
        {
            get
            {
                // A stored 0, also the fallback, is returned as is and skips the clamp. Any other
                // value is clamped: with bounds 100 and 10000, a stored 50 reads as 100.
                var storedValue = _db.AutoGet(0);
                if (storedValue == 0)
                {
                    return storedValue;
                }

                return CheckMinMax(storedValue
                     , min: _appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond
                     , max: _appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond);
            }
            set
            {
                // The check compares against the clamped value. With a maximum of 10000 and 20000
                // stored, assigning 10000 matches the getter and leaves 20000 in the store.
                if (DownloadTransferKiloBytesPerSecond != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int UploadTransferKiloBytesPerSecond
        {
            get
            {
                // Same rule as the download rate: 0 passes through unclamped, and every other
                // value is held to the same bounds from app settings.
                var storedValue = _db.AutoGet(0);
                if (storedValue == 0)
                {
                    return storedValue;
                }

                return CheckMinMax(storedValue
                    , min: _appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond
                    , max: _appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond);
            }
            set
            {
                if (UploadTransferKiloBytesPerSecond != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int DownloadQueues
        {
            get
            {
                // The app-settings default is clamped too, so a default outside the customer
                // bounds still reads as a value inside them.
                var storedValue = _db.AutoGet(_appSettings.DownloadQueues);
                return CheckMinMax(storedValue
                    , min: _appSettings.CustomerSettingsMinSupportedDownloadQueues
                    , max: _appSettings.CustomerSettingsMaxSupportedDownloadQueues);
            }
            set
            {
                // Stored 20 with a maximum of 8 reads as 8; assigning 8 then compares equal and
                // leaves 20 stored.
                if (DownloadQueues != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int UploadQueues
        {
            get
            {
                // Same as DownloadQueues, using the upload default and the upload bounds.
                var storedValue = _db.AutoGet(_appSettings.UploadQueues);
                return CheckMinMax(storedValue
                    , min: _appSettings.CustomerSettingsMinSupportedUploadQueues
                    , max: _appSettings.CustomerSettingsMaxSupportedUploadQueues);
            }
            set
            {
                if (UploadQueues != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ExcludeNewCloudFolders
        {
            get { return _db.AutoGet(true); }
            set
            {
                if (ExcludeNewCloudFolders != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public AppMode AppMode
        {
            get { return _db.AutoGet(DefaultAppMode); }
            set
            {
                if (AppMode != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int OnboardingVersion
        {
            get
            {
                // The fallback is 1 and the lower bound is 1, so a stored 0 or a negative number
                // reads as 1.
                return CheckMinMax(min: 1, max: int.MaxValue
                    , value: _db.AutoGet(1));
            }
            set
            {
                if (OnboardingVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ProxySettingsType ProxySettingsType
        {
            get { return _db.AutoGet(ProxySettingsType.AutoDetect); }
            set
            {
                if (ProxySettingsType != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string? ProxyServer
        {
            // The fallback is an empty string, so this reads as null only when null itself was
            // stored.
            get { return _db.AutoGet(string.Empty); }
            set
            {
                if (ProxyServer != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int? ProxyPort
        {
            // Reads null when no port is stored.
            get { return _db.AutoGet<int?>(null); }
            set
            {
                if (ProxyPort != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int ReleaseNotesVersion
        {
            get
            { return _db.AutoGet(0); }
            set
            {
                if (ReleaseNotesVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableAutoConnect
        {
            get { return _db.AutoGet(true); }
            set
            {
                if (EnableAutoConnect != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public BackupItemsDisplayMode BackupItemsDisplayMode
        {
            get { return _db.AutoGet(BackupItemsDisplayMode.List); }
            set
            {
                if (BackupItemsDisplayMode != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string? BackupItemInterval
        {
            // Falls back to the text form of ImmediateIntervalExpression.
            get { return _db.AutoGet(IntervalOptionEnumExtensions.ImmediateIntervalExpression.ToString()); }
            set
            {
                if (BackupItemInterval != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ContentFilter ContentFilter
        {
            // Both ContentFilter and EnableDeduplicationForPhotosAndVideos take their fallbacks
            // from app settings, so those defaults are not fixed here.
            get { return _db.AutoGet(_appSettings.DefaultPostOnboardingContentFilter); }
            set
            {
                if (ContentFilter != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableDeduplicationForPhotosAndVideos
        {
            get { return _db.AutoGet(_appSettings.DefaultPostOnboardingDedupeChecked); }
            set
            {
                if (EnableDeduplicationForPhotosAndVideos != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableNotificationBadging
        {
            get { return _db.AutoGet(true); }
            set
            {
                if (EnableNotificationBadging != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool IsGetChangesInStuckState
        {
            get { return _db.AutoGet(false); }
            set
            {
                if (IsGetChangesInStuckState != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool FilterOutPotentialDuplicatesFromApplePhotosLibrary
        {
            get { return _db.AutoGet(false); }
            set
            {
                if (FilterOutPotentialDuplicatesFromApplePhotosLibrary != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool HasCustomerSeenApplePhotosDuplicatesPrompt
        {
            get { return _db.AutoGet(false); }
            set
            {
                if (HasCustomerSeenApplePhotosDuplicatesPrompt != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastShownOverQuotaNotificationTime
        {
            get
            {
                return _db.AutoGet<DateTimeOffset?>(null);
            }
            set
            {
                if (LastShownOverQuotaNotificationTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? DelighterTrackingTime
        {
            get
            {
                return _db.AutoGet<DateTimeOffset?>(null);
            }
            set
            {
                if (DelighterTrackingTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastShownDelighterTime
        {
            get
            {
                return _db.AutoGet<DateTimeOffset?>(null);
            }
            set
            {
                if (LastShownDelighterTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastSentBackupMetrics
        {
            get
            {
                return _db.AutoGet<DateTimeOffset?>(null);
            }
            set
            {
                // Unlike most properties, this setter writes on every assignment without comparing
                // first.
                _db.AutoSet(value);
            }
        }

        public int DelighterNotificationCount
        {
            get { return _db.AutoGet(0); }
            set
            {
                if (DelighterNotificationCount != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ThisDayNotification? CachedThisDayNotification
        {
            get { return _db.AutoGet<ThisDayNotification?>(null); }
            set
            {
                // Writes on every assignment, with no equality check.
                _db.AutoSet(value);
            }
        }

        public System.Collections.Generic.IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers
        {
            // When nothing is stored, each read gets a new empty dictionary as its fallback. The
            // setter writes on every assignment.
            get { return _db.AutoGet(new System.Collections.Generic.Dictionary<ConditionalEventHandlerKey, DateTimeOffset>()); }
            set
            {
                _db.AutoSet(value);
            }
        }

        public System.Collections.Generic.IDictionary<AccountFeatureName, AccountFeatureState> AccountFeatures
        {
            // Same pattern as SatisfiedConditonalEventHandlers: a new empty dictionary is the
            // fallback, and every assignment is written.
            get { return _db.AutoGet(new System.Collections.Generic.Dictionary<AccountFeatureName, AccountFeatureState>()); }
            set
            {
                _db.AutoSet(value);
            }
        }

        public bool HasBackfilledHiddenNodes
        {
            get { return _db.AutoGet(false); }
            // Written on every assignment, with no equality check.
            set { _db.AutoSet(value); }
        }

        public int FtueVersion
        {
            get { return _db.AutoGet(0); }
            set
            {
                if (FtueVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        [CanBeNull]
        public bool? ShouldCollapseNavigationMenu
        {
            // Null means no preference has been stored; the setter writes on every assignment.
            get => _db.AutoGet<bool?>(null);
            set => _db.AutoSet(value);
        }

        public StoriesNotification? CachedStoriesNotification
        {
            get { return _db.AutoGet<StoriesNotification?>(null); }
            set
            {
                // Writes on every assignment, as CachedThisDayNotification does.
                _db.AutoSet(value);
            }
        }

        /// <summary>
        /// The lower bound is tested first. With min 1 and max 8, a value of 0 returns 1, 12
        /// returns 8, and 5 returns 5.
        /// </summary>
        private int CheckMinMax(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        protected override void WatcherChangedAction()
        {
            // Subscribers to Changed receive this instance before the base class's own change
            // handling runs.
            _changed.OnNext(this);
            base.WatcherChangedAction();
        }
    }
}
