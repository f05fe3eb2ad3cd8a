/*
 * Watches sync delete events and shows a high-priority toast when local file deletions or cloud
 * node trashings exceed a threshold within a sliding time window. Subscribe builds two independent
 * pipelines, each with its own handler and flag, so local and cloud bursts are reported
 * separately. Each handler shows one toast, records a business metric and a health metric, then
 * mutes itself until a wait taken from settings has elapsed. Both subscriptions live in one
 * composite scope that Unsubscribe and Dispose tear down.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Services.FilesSync.Events;

using NullGuard;

using Serilog;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class SyncMassDeletesNotificationHandler : ICloudDriveEventHandler, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IToastNotificationService _notificationService;
        private readonly ISchedulers _schedulers;
        private readonly ICloudDriveWebNavigator _webNavigator;

        /// <summary>
        /// Holds both pipeline subscriptions; disposing it stops all monitoring at once.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// Cooldown flags. Each is set when a toast is shown, checked first by its handler, and
        /// cleared by a delayed task, so further threshold crossings during the wait are dropped.
        /// </summary>
        private bool _localDeletesNotificationShowed;
        private bool _cloudDeletesNotificationShowed;

        public SyncMassDeletesNotificationHandler(
            ILogger logger,
            IAppSettings appSettings,
            IToastNotificationService notificationService,
            ISchedulers schedulers,
            ICloudDriveWebNavigator webNavigator)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (notificationService == null)
            {
                throw new ArgumentNullException(nameof(notificationService));
            }

            if (schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers));
            }

            if (webNavigator == null)
            {
                throw new ArgumentNullException(nameof(webNavigator));
            }

            _scope = new CompositeDisposable();

            _logger = logger;
            _appSettings = appSettings;
            _notificationService = notificationService;
            _schedulers = schedulers;
            _webNavigator = webNavigator;
            _localDeletesNotificationShowed = false;
            _cloudDeletesNotificationShowed = false;
        }

        public void Subscribe(IObservable<ICloudDriveEvent> events)
        {
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            // Each buffered window is measured by its event count. The window length and threshold
            // are lambdas, so they are read from settings whenever they are invoked rather than
            // fixed here.
            events
                .OfType<SyncLocalFileDeletedEvent>()
                .PublishAfterExceedingThresholdInSlidingTimeBuffer(
                    t => t.Count,
                    () => TimeSpan.FromSeconds(_appSettings.MassDeletesNotificationWindowInSeconds),
                    () => _appSettings.MassDeletesThresholdForCurrentWindow,
                    _schedulers)
                .Subscribe(_ => HandleLocalDeleteEventsInWindow())
                .WithScope(_scope);

            // Same operator and settings as the local pipeline, but fed by cloud trash events and
            // routed to the cloud handler.
            events
                .OfType<SyncCloudNodeTrashedEvent>()
                .PublishAfterExceedingThresholdInSlidingTimeBuffer(
                    t => t.Count,
                    () => TimeSpan.FromSeconds(_appSettings.MassDeletesNotificationWindowInSeconds),
                    () => _appSettings.MassDeletesThresholdForCurrentWindow,
                    _schedulers)
                .Subscribe(_ => HandleCloudDeleteEventsInWindow())
                .WithScope(_scope);

            _logger.Information("Successfully registered handlers to monitor mass deletes event and show notification.");
        }

        /// <summary>
        /// The value emitted by the pipeline is discarded; only the fact that the threshold was
        /// crossed matters.
        /// </summary>
        private void HandleLocalDeleteEventsInWindow()
        {
            if (_localDeletesNotificationShowed)
            {
                return;
            }

            _localDeletesNotificationShowed = true;
            // The logged number is the configured threshold, not the count of deletes actually
            // buffered.
            _logger.Information("Publishing notification for {0} mass local deletes because corresponding nodes in cloud were trashed", _appSettings.MassDeletesThresholdForCurrentWindow);

            var notification = GetSyncMassDeletesNotification();
            _notificationService.Publish(notification);
            App.AddBusinessMetric(BusinessMetrics.MassDelete, 1, "Local");
            App.AddHealthMetric(HealthMetrics.MassDelete.Local, 1);

            // Example: with a wait of 300 seconds, local bursts within five minutes of this toast
            // are ignored. The delay is not awaited, so this method returns at once.
            Task.Delay(TimeSpan.FromSeconds(_appSettings.WaitTimeBetweenMassDeletesNotificationsInSeconds)).ContinueWith(_ => { _localDeletesNotificationShowed = false; });
        }

        /// <summary>
        /// Mirrors the local handler with its own flag, so a cloud burst is still reported while
        /// the local handler is cooling down.
        /// </summary>
        private void HandleCloudDeleteEventsInWindow()
        {
            if (_cloudDeletesNotificationShowed)
            {
                return;
            }

            _cloudDeletesNotificationShowed = true;
            _logger.Information("Publishing notification for {0} mass cloud deletes because corresponding local files/folders were moved to trash", _appSettings.MassDeletesThresholdForCurrentWindow);

            var notification = GetSyncMassDeletesNotification();
            _notificationService.Publish(notification);
            App.AddBusinessMetric(BusinessMetrics.MassDelete, 1, "Cloud");
            App.AddHealthMetric(HealthMetrics.MassDelete.Cloud, 1);

            Task.Delay(TimeSpan.FromSeconds(_appSettings.WaitTimeBetweenMassDeletesNotificationsInSeconds)).ContinueWith(_ => { _cloudDeletesNotificationShowed = false; });
        }

        /// <summary>
        /// Both directions use the same title, short message and button; only the log line and the
        /// metrics tell them apart.
        /// </summary>
        private SyncDeletesNotification GetSyncMassDeletesNotification()
        {
            var notification = new SyncDeletesNotification
            {
                Title = Strings.clouddrive_desktop_notification_syncmassdeletes_title,
                Message = Strings.clouddrive_desktop_notification_syncmassdeletes_shortmessage,
                ActionButtonText = Strings.clouddrive_desktop_notification_campaignwindow_button,
                Priority = ToastNotificationPriority.High
            };

            // Each toast gets its own subscription, and a click sends the web navigator to the
            // delete help page.
            notification.OnActionClicked.Subscribe(NavigateToDesktopDeleteFAQHelpPage);

            return notification;
        }

        /// <summary>
        /// Disposing the shared scope ends both pipelines together.
        /// </summary>
        public void Unsubscribe() => _scope.Dispose();

        private void NavigateToDesktopDeleteFAQHelpPage(IToastNotification massDeletesNotification) => _webNavigator.NavigateTo(CloudDriveLink.DesktopDeleteFaq);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the subscription scope is released, and only when called with disposing set to
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
            }
        }
    }
}
