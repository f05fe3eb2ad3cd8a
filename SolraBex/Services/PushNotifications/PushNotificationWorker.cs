/*
 * Keeps the push notification connection up. Start connects once and subscribes a timer tick, and
 * each tick starts a background reconnect only when the service is not connected and no earlier
 * reconnect is still running. Stop removes the timer and disconnects. The _connecting flag links
 * each tick to its reconnect task.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.PushNotifications
{
    /// <summary>
    /// Connects the push notification service at start and, while it is down, connects it again
    /// on the timer (at the interval changes are polled without push).
    /// </summary>
    public class PushNotificationWorker : IWorker
    {
        private readonly IPushNotificationService _pushNotificationService;
        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private IDisposable _unsubscribeTimer;
        /// <summary>
        /// True from a tick's reconnect start until its task finishes, so slow connects do not pile
        /// up.
        /// </summary>
        private bool _connecting;

        public PushNotificationWorker([NotNull] IPushNotificationService pushNotificationService, [NotNull] TickTockTimer timer,
            [NotNull] IAppSettings appSettings, [NotNull] ILogger logger)
        {
            _pushNotificationService = pushNotificationService;
            _timer = timer;
            _appSettings = appSettings;
            _logger = logger;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.PushNotification;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.PushNotification;

        public Action<Exception> UnhandledException { get; set; }

        public async Task<bool> Start()
        {
            // With push disabled no timer is set, yet Start still reports success.
            if (!_appSettings.PushNotificationsEnabled)
            {
                _logger.Information("Push notifications are disabled");
                return true;
            }

            // An exception from this first connect leaves Start without a timer.
            await Connect().ConfigureAwait(false);
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.CloudDriveGetChangesPushDisabledTimeInSeconds),
                TimerTick, UnhandledException, DateTimeOffset.Now);
            return true;
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            // Disconnect also runs when Start never connected, as with push disabled.
            return Task.FromResult(_pushNotificationService.Disconnect());
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (_connecting || _pushNotificationService.IsConnected)
            {
                return;
            }
            _connecting = true;
            // The continuation runs whether Connect succeeded or threw, so the flag clears and
            // faults go to UnhandledException instead of being lost.
            Task.Run(Connect).ContinueWith(t =>
            {
                _connecting = false;
                if (t.Exception != null)
                {
                    UnhandledException?.Invoke(t.Exception);
                }
            });
        }

        private async Task Connect()
        {
            var connected = await _pushNotificationService.Connect().ConfigureAwait(false);
            _logger.Information("Push notifications connected: {Connected}", connected);
        }
    }
}
