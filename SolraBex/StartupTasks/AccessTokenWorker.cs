/*
 * Keeps an access token renewed in the background and restarts the app when the stored refresh
 * token file is renamed, changed or deleted. Start fetches the current token and works out when
 * the next renewal is due. It then runs one tick at once and sets up the file watcher; later
 * renewals come from the TickTockTimer subscription through TimerTick. The _refreshing flag is
 * shared by Start and TimerTick, so a tick that arrives while a fetch or renewal is still running
 * returns without work. Stop and Dispose release the timer and watcher subscriptions.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AccessTokenWorker : IWorker, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IAuthService _service;
        private readonly IAppRestart _appRestart;
        private readonly TickTockTimer _timer;
        /// <summary>
        /// Earliest time the next renewal may run; ticks before it return at once. Start sets it to
        /// now when there is no usable token, so the first tick renews straight away.
        /// </summary>
        private DateTimeOffset _nextAccessTokenRefreshDate;
        private readonly string _refreshTokenFilePath;
        private FileSystemWatcher _refreshTokenWatcher;
        private IDisposable _refreshTokenTamperSubscription;
        private IDisposable _refreshTokenWatcherErrorSubscription;
        
        /// <summary>
        /// True while a fetch or renewal is in flight. Because TimerTick awaits, a new tick can
        /// fire mid-renewal, and this flag stops the two from overlapping.
        /// </summary>
        private bool _refreshing;
        
        public AccessTokenWorker(
            [NotNull] [NullGuard.AssertNotNull] IAuthService service,
            [NotNull] [NullGuard.AssertNotNull] IAppSettings appSettings,
            [NotNull] [NullGuard.AssertNotNull] ILogger logger,
            [NotNull] [NullGuard.AssertNotNull] IAppRestart appRestart, 
            [NotNull] [NullGuard.AssertNotNull] IAppInfo appInfo,
            [NotNull] [NullGuard.AssertNotNull] TickTockTimer timer
            )
        {
            _service = service;
            _appSettings = appSettings;
            _logger = logger;
            _appRestart = appRestart;
            _timer = timer;
            // The watcher below splits this path back into a directory to watch and a file name to
            // filter on.
            _refreshTokenFilePath = Path.Combine(appInfo.LocalStoragePath, "refresh-token");
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AccessToken;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.AccessToken;
        
        public Action<Exception> UnhandledException { get; set; }

        public async Task<bool> Start()
        {
            // Set before subscribing, so any tick during the initial fetch is ignored; the
            // continuation clears it whether the fetch succeeded or faulted.
            _refreshing = true;
            _unsubscribeTimer = _timer.Tick.Subscribe(TimerTick);
            var accessToken = (await _service.GetAccessTokenAsync().ContinueWith(t =>
            {
                _refreshing = false;
                // A faulted fetch yields an empty token, which IsAccessTokenUsable rejects, so the
                // refresh date becomes now and the tick below renews immediately.
                return t.IsFaulted ? new AmazonAccessToken() : t.Result;
            }).ConfigureAwait(false));
            // For a token expiring 60 minutes after now, the next renewal is scheduled 48 minutes
            // after now.
            _nextAccessTokenRefreshDate = IsAccessTokenUsable(accessToken) 
                ? Get80PercentOfExpiration(DateTimeOffset.Now, accessToken!.Expiration) 
                : DateTimeOffset.Now;
            
            // Refresh immediately; this will cause the backoff retry to kick in if the 
            // service is currently down so that we have a valid access token ready to go
            // when we come online.
            TimerTick(DateTimeOffset.Now);

            // TimerTick is async void, so this runs as soon as the renewal reaches its first await
            // rather than after the renewal finishes.
            SetupRefreshTokenWatcher();
                
            return true;
        }

        private void SetupRefreshTokenWatcher()
        {
            // Earlier instances are disposed first because the Error handler below calls this
            // method again to rebuild everything.
            if (_refreshTokenWatcher != null)
            {
                _refreshTokenWatcher.Dispose();
            }

            if (_refreshTokenTamperSubscription != null)
            {
                _refreshTokenTamperSubscription.Dispose();
            }

            if (_refreshTokenWatcherErrorSubscription != null)
            {
                _refreshTokenWatcherErrorSubscription.Dispose();
            }
            
            _refreshTokenWatcher = new FileSystemWatcher
            {
                // We need to watch the directory, because watching the file doesn't
                // work on macOS when someone deletes the file and watching the deletion
                // and we need to be notified.
                //
                Path = Path.GetDirectoryName(_refreshTokenFilePath)!,
                Filter = Path.GetFileName(_refreshTokenFilePath)
            };

            // Rename, change and delete events all count as tampering; creation events are not
            // subscribed.
            var tampering = new[]
            {
                Observable.FromEventPattern<RenamedEventHandler, FileSystemEventArgs>(
                    h => _refreshTokenWatcher.Renamed += h,
                    h => _refreshTokenWatcher.Renamed -= h).Select(x => x.EventArgs),
                Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                    h => _refreshTokenWatcher.Changed += h,
                    h => _refreshTokenWatcher.Changed -= h).Select(x => x.EventArgs),
                Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                    h => _refreshTokenWatcher.Deleted += h,
                    h => _refreshTokenWatcher.Deleted -= h).Select(x => x.EventArgs),
            };

            _refreshTokenTamperSubscription =
                Observable.Merge(tampering)
                    .Subscribe(OnRefreshTokenTampered);

            // Any watcher error rebuilds the watcher, which also disposes this subscription and
            // the watcher that raised the error.
            _refreshTokenWatcherErrorSubscription =
                Observable.FromEventPattern<ErrorEventHandler, ErrorEventArgs>(
                        h => _refreshTokenWatcher.Error += h,
                        h => _refreshTokenWatcher.Error -= h)
                    .Subscribe(e =>
                    {
                        // Always re-create the watcher
                        //
                        SetupRefreshTokenWatcher();
                    });

            // Enabled only after all handlers are attached, so no event is raised before anything
            // listens.
            _refreshTokenWatcher.EnableRaisingEvents = true;
        }

        private void OnRefreshTokenTampered(FileSystemEventArgs args)
        {
            _logger.Error($"Refresh token tampering detected ({args.ChangeType.ToString()})");

            // For a rename, the file at the event path is removed if it still exists; the
            // existence check below then decides whether to restart.
            if (args.ChangeType == WatcherChangeTypes.Renamed && File.Exists(args.FullPath))
            {
                File.Delete(args.FullPath);
            }

            // The app restarts only when the token file is gone; a change that leaves the file in
            // place is only logged.
            if (!File.Exists(_refreshTokenFilePath))
            {
                _appRestart.Restart();
            }
        }

        /// <summary>
        /// The fields are nulled so that a later SetupRefreshTokenWatcher starts with nothing to
        /// dispose.
        /// </summary>
        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            _refreshTokenWatcher?.Dispose();
            _refreshTokenTamperSubscription?.Dispose();
            _refreshTokenWatcherErrorSubscription?.Dispose();
            _refreshTokenWatcher = null!;
            _refreshTokenTamperSubscription = null!;
            _refreshTokenWatcherErrorSubscription = null!;
            return Task.FromResult(true);
        }
        
        private static bool IsAccessTokenUsable(AmazonAccessToken accessToken)
        {
            return accessToken != null && accessToken.HasValue && !accessToken.IsExpired;
        }
        
        /// <summary>
        /// async void, so exceptions cannot reach a caller and are caught below; finally clears
        /// _refreshing on every exit, including the early returns.
        /// </summary>
        private async void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
                return;

            try
            {
                var maxRetries = _appSettings.AccessTokenMaxRetries;
                var timeBetweenRetries = TimeSpan.FromSeconds(_appSettings.AccessTokenTimeBetweenRetriesInSeconds);

                // We will sometimes need to refresh the token in less than 5 min, e.g. when introspection
                // fails with 401 Unauthorized. Retries are there for the cases when Map is down and
                // you might need more than 1 attempt before you succeed.
                for (var retry = 0; retry < maxRetries; retry++)
                {
                    // A successful renewal moves the date forward, so the next iteration returns
                    // here. A failed one keeps the old date, and the loop tries again, up to
                    // maxRetries attempts. With maxRetries of 0 the loop never runs, and a due
                    // refresh goes straight to the fatal path.
                    if (tick < _nextAccessTokenRefreshDate)
                    {
                        return;
                    }
                    
                    _refreshing = true;

                    // The first attempt runs at once; only later attempts wait the configured
                    // delay.
                    if (retry > 0)
                    {
                        await Task.Delay(timeBetweenRetries).ConfigureAwait(false);
                        _logger.Warning("Trying to refresh access token, try {0}/{1}", retry + 1, maxRetries);
                    }
                    
                    // An exception here ends all remaining attempts and jumps to the catch, which
                    // logs without recording the fatal metric.
                    var accessToken = await _service.RenewAccessTokenAsync().ConfigureAwait(false);

                    // An unusable token leaves the refresh date unchanged, which makes the next
                    // iteration retry.
                    if (IsAccessTokenUsable(accessToken))
                    {
                        _nextAccessTokenRefreshDate = Get80PercentOfExpiration(tick, accessToken!.Expiration);
                        _logger.Information("Next access token refresh will happen after {0}", _nextAccessTokenRefreshDate);
                    }
                }

                // If the last attempt succeeded, the date is now in the future and this returns;
                // otherwise every attempt failed.
                if (tick < _nextAccessTokenRefreshDate)
                {
                    return;
                }

                _logger.Fatal("Failed to refresh access token {0} times.", maxRetries);
                App.AddHealthMetric(HealthMetrics.Fatal.RefreshAccessToken, counterValue: 1);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to refresh access token.");
            }
            finally
            {
                _refreshing = false;
            }
        }
        
        /// <summary>
        /// The time left is measured from signalTime, and 80% of it is added to the current time.
        /// For example, with expiration 10 minutes after signalTime, the result is 8 minutes after
        /// now.
        /// </summary>
        private static DateTimeOffset Get80PercentOfExpiration(DateTimeOffset signalTime, DateTimeOffset expiration)
        {
            var timeLeft = expiration - signalTime;
            var time80PercentOfLeftTime = timeLeft.TotalMilliseconds * 0.8;
            return DateTimeOffset.Now.AddMilliseconds(time80PercentOfLeftTime);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private IDisposable _unsubscribeTimer;

        /// <summary>
        /// Releases the timer and watcher event subscriptions; nothing is freed on the finalizer
        /// path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTokenTamperSubscription?.Dispose();
                _refreshTokenWatcherErrorSubscription?.Dispose();
                _unsubscribeTimer?.Dispose();
            }
        }
    }
}
