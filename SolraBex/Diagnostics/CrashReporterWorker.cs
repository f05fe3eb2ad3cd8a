/*
 * Sends crash log files through CrashReportUploader, as a worker that is started and stopped.
 * Start subscribes TimerTick to the timer. Each tick runs SendCrashLogs on the thread pool unless
 * an earlier run is still going, and reports a faulted run through UnhandledException.
 * SendCrashLogs goes through the top level of the crash logs folder in path order, awaits one
 * upload at a time, and logs how many succeeded. Stop ends the subscription.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using Amazon.Diagnostics.Spectator.Shared;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Uploads the crash logs in the crash logs folder every SendCrashLogsTimeInSeconds; an
    /// uploaded (or expired) log is deleted by the uploader, a failed one is tried again later.
    /// </summary>
    public class CrashReporterWorker : IWorker
    {
        private readonly CrashReportUploader _uploader;
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private IDisposable _unsubscribeTimer;
        /// <summary>
        /// True from a tick until its send finishes; ticks that arrive in between are dropped, not
        /// queued.
        /// </summary>
        private bool _sending;

        public CrashReporterWorker([NotNull] CrashReportUploader uploader, [NotNull] TickTockTimer timer, [NotNull] IAppInfo appInfo,
            [NotNull] IAppSettings appSettings, [NotNull] ILogger logger)
        {
            _uploader = uploader;
            _timer = timer;
            _appInfo = appInfo;
            _appSettings = appSettings;
            _logger = logger;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CrashReporter;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CrashReporter;

        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // UnhandledException is read at this call, so a handler set after Start is not passed
            // to the timer.
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SendCrashLogsTimeInSeconds),
                TimerTick, UnhandledException, DateTimeOffset.Now);
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            // Stop before Start, or a second Stop, finds null and does nothing.
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            return Task.FromResult(true);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (_sending)
            {
                return;
            }
            _sending = true;
            Task.Run(SendCrashLogs).ContinueWith(t =>
            {
                // Cleared whether the run succeeded or faulted, so the next tick can send again.
                _sending = false;
                if (t.Exception != null)
                {
                    UnhandledException?.Invoke(t.Exception);
                }
            });
        }

        private async Task SendCrashLogs()
        {
            if (!Directory.Exists(_appInfo.CrashLogsPath))
            {
                return;
            }
            var sent = 0;
            foreach (var file in Directory.GetFiles(_appInfo.CrashLogsPath, "*.crash", SearchOption.TopDirectoryOnly).OrderBy(f => f))
            {
                var result = await _uploader.Upload(file).ConfigureAwait(false);
                // Item1 marks a successful upload; a failed upload is simply left out of the
                // count.
                if (result.Item1)
                {
                    sent++;
                }
            }
            if (sent > 0)
            {
                _logger.Information("Uploaded {Count} crash logs", sent);
            }
        }
    }
}
