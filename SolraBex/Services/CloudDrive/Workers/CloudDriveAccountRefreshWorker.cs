/*
 * Keeps a shared account record up to date from Cloud Drive and raises quota events and
 * notifications when the quota state changes. On Start, and then on each timer tick, it fetches
 * quota, preferences and account features in parallel and writes the results into the account
 * object. UpdateAccountInfo fetches only the quota, on demand. Both paths share the
 * _lockedForUpdate flag: it is set before work starts and cleared in a continuation, and a refresh
 * that finds it set returns without doing anything. Quota updates compare the near-quota and
 * over-quota flags from before and after the write, which decides which notifications are cleared
 * or published.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Workers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    /// <summary>
    /// Fetches Account Information from Cloud Drive as well as handling changes
    /// </summary>
    public class CloudDriveAccountRefreshWorker : IWorker, IAccountService
    {
        /// <summary>
        /// The profile image's box size
        /// </summary>
        private const int AvatarViewBoxSize = 60;

        /// <summary>
        /// The update methods cast this to AccountInfo, so the injected instance must be that
        /// concrete type or every successful fetch throws InvalidCastException.
        /// </summary>
        [NotNull] private readonly IAccountInfo _accountInfo;
        [NotNull] private readonly IAppSettings _appSettings;
        [NotNull] private readonly ICloudDriveService _cloudDriveService;
        [NotNull] private readonly IThumbnailService _thumbnailService;
        [NotNull] private readonly ICustomerSettings _customerSettings;
        [NotNull] private readonly IEventService _eventService;
        [NotNull] private readonly ILogger _logger;
        [NotNull] private readonly IPhotosService _photosService;
        [NotNull] private readonly IPopupNotificationCenter _notificationCenter;
        [NotNull] private readonly TickTockTimer _timer;
        /// <summary>
        /// True while the last quota reading showed space available; it lets QuotaAvailable be
        /// published only on the change from no space to some space.
        /// </summary>
        private bool _wasQuotaAvailable;
        /// <summary>
        /// Set while a refresh is running and cleared by that refresh's continuation; both refresh
        /// paths return early while it is set.
        /// </summary>
        private bool _lockedForUpdate;

        /// <summary>
        /// Subscription returned by TickEvery; it is null until Start runs, and disposing it stops
        /// further ticks.
        /// </summary>
        private IDisposable _unsubscribeTimer;

        public CloudDriveAccountRefreshWorker(
            [NotNull] IAccountInfo accountInfo,
            [NotNull] IAppSettings appSettings,
            [NotNull] ICloudDriveService cloudDriveService,
            [NotNull] IThumbnailService thumbnailService,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IEventService eventService,
            [NotNull] ILogger logger,
            [NotNull] IPhotosService photosService,
            [NotNull] IPopupNotificationCenter notificationCenter,
            [NotNull] TickTockTimer timer)
        {
            if (accountInfo == null) throw new ArgumentNullException(nameof(accountInfo));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (cloudDriveService == null) throw new ArgumentNullException(nameof(cloudDriveService));
            if (thumbnailService == null) throw new ArgumentNullException(nameof(thumbnailService));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (photosService == null) throw new ArgumentNullException(nameof(photosService));
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            if (timer == null) throw new ArgumentNullException(nameof(timer));

            _accountInfo = accountInfo;
            _appSettings = appSettings;
            _cloudDriveService = cloudDriveService;
            _thumbnailService = thumbnailService;
            _customerSettings = customerSettings;
            _eventService = eventService;
            _logger = logger;
            _photosService = photosService;
            _notificationCenter = notificationCenter;
            _timer = timer;

            _wasQuotaAvailable = true; //to avoid showing drop down toast at first time
        }

        /// <inheritdoc />
        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CloudDriveAccountRefresh;

        /// <inheritdoc />
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
            HealthMetrics.WorkerRestartedTooManyTimes.CloudDriveAccountRefresh;

        /// <inheritdoc />
        [NotNull]
        public Action<Exception> UnhandledException { get; set; }

        /// <inheritdoc />
        [NotNull]
        public Task<bool> Start()
        {
            // Start by updating the account and starting the timer (so that it can be restarted in the middle, instead of waiting for the first timer expired).
            Task.Run(() => RefreshAccountInfo(DateTimeOffset.Now));

            // The interval is passed as a function rather than as a fixed value, so the setting is
            // read whenever the timer calls it; RefreshAccountInfo receives the tick time.
            _unsubscribeTimer = _timer.TickEvery(
                () => TimeSpan.FromSeconds(_appSettings.CloudDriveAccountRefreshTimeInSeconds),
                RefreshAccountInfo
            );
            // Reports success at once; the first refresh started above runs in the background and
            // is not awaited.
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        [NotNull]
        public Task<bool> Stop()
        {
            // The null-conditional makes Stop before Start a no-op.
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        [NotNull]
        public Task<bool> UpdateAccountInfo()
        {
            // Returns false without any network call when a refresh already holds the flag.
            if (_lockedForUpdate)
            {
                return Task.FromResult(false);
            }
            _lockedForUpdate = true;

            // Only the quota is refreshed here, not preferences or features. Task.Run unwraps the
            // async delegate, so the continuation sees the Task<bool> from UpdateQuotaInfo.
            return Task.Run(UpdateQuotaInfo)
                .ContinueWith(
                    t =>
                    {
                        // The flag is cleared before the exception is reported, so a throwing
                        // handler cannot leave later refreshes blocked.
                        _lockedForUpdate = false;
                        if (t.Exception != null)
                        {
                            // t.Exception is an AggregateException wrapping whatever
                            // UpdateQuotaInfo threw, for example an InvalidCastException from the
                            // cast.
                            UnhandledException(t.Exception);
                        }
                        // t.Result is read only when the task ran to completion; UnhandledException
                        // has already been handed any exception above.
                        return t.Status == TaskStatus.RanToCompletion && t.Result;
                    },
                    TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <inheritdoc />
        [ItemNotNull]
        public async Task<string> GetProfileImage([NotNull] string avatarNodeId)
        {
            // The cache path is keyed by node id and the "60,60" size string, so the same avatar
            // maps to the same file on every call.
            var path = ThumbnailWorker.CreateDefaultPath(avatarNodeId, $"{AvatarViewBoxSize},{AvatarViewBoxSize}");
            // A valid cached thumbnail is reused, and only a missing or invalid one is downloaded.
            if (!_thumbnailService.IsThumbnailValid(path))
            {
                _logger.Information("Downloading Avatar Node: " + avatarNodeId);
                try
                {
                    await _thumbnailService.GetSmartCroppedThumbnail(avatarNodeId, null, AvatarViewBoxSize, AvatarViewBoxSize, path).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    _logger.Error("Unable to download avatar thumbnail path " + path);
                    // The file at the path is removed so the next call downloads again instead of
                    // finding a partial file. The empty return is what UpdatePreferences treats as
                    // failure.
                    _thumbnailService.DeleteThumbnails(path.FromSingle());
                    return string.Empty;
                }
            }

            return path;
        }

        #region Network
        /// <description>
        /// Update the Account information
        /// </description>
        /// <params>dateTimeOffset - Date that is fetching the Account Information, used to ensure that only one request is course through the system</params>
        private void RefreshAccountInfo(DateTimeOffset dateTimeOffset)
        {
            if (_lockedForUpdate)
            {
                return;
            }

            _logger.Debug($"Refreshing Quota and Preferences Information on account {dateTimeOffset}");

            _lockedForUpdate = true;

            // The three requests run at the same time. ContinueWith runs whether they succeed or
            // fault, so the flag is cleared either way; the dateTimeOffset argument is used only
            // in the log line above.
            Task.WhenAll(
                    UpdateQuotaInfo(),
                    UpdatePreferences(),
                    UpdateAccountFeatures()
                )
                .ContinueWith(_ => _lockedForUpdate = false);
        }

        /// <summary>
        /// Update the Quota Information of Account
        /// </summary>
        [ItemNotNull]
        private async Task<bool> UpdateQuotaInfo()
        {
            // A null or unsuccessful response leaves every account field untouched and reports
            // false.
            var response = await _cloudDriveService.GetQuota(true).ConfigureAwait(false);
            if (response == null || !response.IsSuccessStatusCode)
            {
                return false;
            }

            // The old flags are captured before the fields below are overwritten, so
            // NotifyQuotaChanges can compare the old state with the new one.
            var wasNearQuota = _accountInfo.IsNearQuota;
            var wasOverQuota = _accountInfo.IsOverQuota;

            var accountInfo = (AccountInfo)_accountInfo;
            accountInfo.Plans = response.Data.plans;
            accountInfo.Available = response.Data.available;
            accountInfo.Benefits = response.Data.benefits;
            accountInfo.Quota = response.Data.quota;

            // Prime benefit holders see the unlimited-photos text. Everyone else sees the total
            // quota formatted by FileSize with up to two decimals.
            if (accountInfo.HasPrimeBenefit)
            {
                accountInfo.AccountHyperLinkText = $"{Strings.clouddrive_desktop_youraccount_yourstoragetitle}: {Strings.clouddrive_desktop_unlimitedphotos}";
            }
            else
            {
                accountInfo.AccountHyperLinkText = $"{Strings.clouddrive_desktop_youraccount_yourstoragetitle}: {new FileSize(response.Data.quota, "0.##").ToString()}";
            }

            // Example: starting from true, a reading of 0 available sets the flag to false with no
            // event; a later reading of any positive amount publishes QuotaAvailable and sets it
            // back to true. Two positive readings in a row publish nothing.
            if (_wasQuotaAvailable && _accountInfo.Available <= 0)
            {
                _wasQuotaAvailable = false;
            }

            if (!_wasQuotaAvailable && _accountInfo.Available > 0)
            {
                _eventService.Publish(new AccountStateEvent(AccountState.QuotaAvailable));
                _wasQuotaAvailable = true;
            }

            // The last-updated time is stamped only after a successful quota write.
            accountInfo.UpdateAccountInfoLastUpdated();

            NotifyQuotaChanges(wasNearQuota, wasOverQuota);
            return true;
        }

        /// <summary>
        /// Leaving over quota clears OverQuota notifications. The else means NearQuota
        /// notifications are cleared only when the account was not over quota before.
        /// </summary>
        private void NotifyQuotaChanges(bool wasNearQuota, bool wasOverQuota)
        {
            //quota notification
            if (wasOverQuota && !_accountInfo.IsOverQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.OverQuota);
            }
            else if (wasNearQuota && !_accountInfo.IsNearQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.NearQuota);
            }

            // Example with a 3600-second interval: last shown 30 minutes ago gives false, 61
            // minutes ago gives true, and never shown gives true.
            var shouldShowInAppNotification = !_customerSettings.LastShownOverQuotaNotificationTime.HasValue
                                              || _customerSettings.LastShownOverQuotaNotificationTime.Value + TimeSpan.FromSeconds(_appSettings.NotifyOverQuotaAfterTimeInSeconds)
                                                < DateTimeOffset.Now;

            // An over-quota notification is published on every successful refresh while over
            // quota. shouldShowInAppNotification only sets its in-app flag.
            if (_accountInfo.IsOverQuota)
            {
                _notificationCenter.Publish(
                    NotificationFactory.Create(NotificationType.OverQuota, shouldShowInAppNotification)
                );
            }
            else if (_accountInfo.IsNearQuota)
            {
                // Near-quota notifications never request the in-app display, and NearQuotaEvent is
                // published on every refresh while near quota.
                _notificationCenter.Publish(
                    NotificationFactory.Create(NotificationType.NearQuota, false)
                );
                _eventService.Publish(new NearQuotaEvent());
            }
        }

        /// <summary>
        /// Update the Account Profile
        /// </summary>
        [ItemNotNull]
        private async Task<bool> UpdatePreferences()
        {
            var response = await _cloudDriveService.GetPreferences().ConfigureAwait(false);
            if (response == null || !response.IsSuccessStatusCode)
            {
                return false;
            }

            var data = response.Data;
            var accountInfo = (AccountInfo)_accountInfo;
            accountInfo.AccountName = data.Name;
            accountInfo.RecognitionEnabled = data.RecognitionEnabled;

            // Without an avatar id the result is success, and any AvatarPath stored earlier is
            // left as it was.
            if (data.AvatarNodeId == null)
            {
                return true;
            }

            var avatarPath = await GetProfileImage(data.AvatarNodeId);
            if (string.IsNullOrEmpty(avatarPath))
            {
                // Name and recognition have already been saved by this point, so a false result
                // here means only the avatar failed.
                accountInfo.AvatarPath = null;
                return false;
            }

            accountInfo.AvatarPath = avatarPath;
            _logger.Information("Avatar Path : "+avatarPath);
            return true;
        }

        /// <summary>
        /// Update the Customer Photo Account Features and corresponding feature status
        /// </summary>
        [ItemNotNull]
        private async Task<bool> UpdateAccountFeatures()
        {
            AmazonHttpResponse<AccountFeaturesResponse> response;
            try
            {
                // Only a NullReferenceException from this call is turned into false; any other
                // exception faults the task.
                response = await _photosService.GetAccountFeatures().ConfigureAwait(false);
            }
            catch(NullReferenceException) {
                return false;
            }
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Merge rule: features not in the response keep their stored state, and returned
            // features overwrite by name or are added.
            var accountFeatures = _customerSettings.AccountFeatures;
            foreach (var feature in response.Data.AccountFeatures)
            {
                accountFeatures[feature.FeatureName] = feature.FeatureState;
            }

            // The merged dictionary is written back through the setter.
            _customerSettings.AccountFeatures = accountFeatures;

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Carries no data; its type alone is the event.
    /// </summary>
    public class CloudDriveGetChangesStartCompletedEvent : ICloudDriveEvent
    {
        public CloudDriveGetChangesStartCompletedEvent()
        {

        }
    }
}
