/*
 * Emits a periodic session heartbeat metric. After InternalRun starts a timer, each tick records a
 * Ping count and whether push notifications are connected. At most once per configured interval,
 * as tracked in the cloud database, it also records a deduplicated ping and a flag when the
 * changes service reports being stuck. The constructor subscribes to the stuck signal and keeps a
 * lock field in step with it, so the timer callback can read it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.PushNotifications;
using Autofac.Core;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class SessionPingTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveChangesService _changesService;
        private readonly Mutable<IPushNotificationService> _pushServiceMutable;
        private readonly Mutable<ICloudDriveDatabase> _cloudDbMutable;
        private readonly TickTockTimer _timer;

        private IPushNotificationService _pushService;
        private ICloudDriveDatabase _cloudDb;
        /// <summary>
        /// Set through Helpers.Interlock while the changes service reports being stuck and released
        /// when it reports otherwise; OnTick only reads it.
        /// </summary>
        private long _getChangesStuckLock;

        public SessionPingTask(
            IAppSettings appSettings,
            ICloudDriveChangesService changesService,
            Mutable<IPushNotificationService> pushSeviceMutable,
            Mutable<ICloudDriveDatabase> cloudDbMutable,
            TickTockTimer timer)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (changesService == null) throw new ArgumentNullException(nameof(changesService));
            if (pushSeviceMutable == null) throw new ArgumentNullException(nameof(pushSeviceMutable));
            if (cloudDbMutable == null) throw new ArgumentNullException(nameof(cloudDbMutable));
            if (timer == null) throw new ArgumentNullException(nameof(timer));

            _appSettings = appSettings;
            _changesService = changesService;
            _pushServiceMutable = pushSeviceMutable;
            _cloudDbMutable = cloudDbMutable;
            _timer = timer;
            _changesService.GetChangesStuck.Subscribe(isStuck => 
            {
                if(isStuck) 
                {
                    Helpers.Interlock.TryLock(ref _getChangesStuckLock);
                }
                else
                {
                    Helpers.Interlock.Unlock(ref _getChangesStuckLock);
                }
            });
        }

        protected override Task InternalRun(StartupContext args)
        {
            _timer.TickEvery(
                () => TimeSpan.FromSeconds(_appSettings.SessionPingTimeInSeconds),
                this.OnTick);
            return Task.FromResult(true);
        }

        private void OnTick(DateTimeOffset tick)
        {
            var metrics = new Dictionary<string, long>{{"Ping",1}};

            // Resolved services are cached in fields; while resolution fails the field stays null
            // and resolution is tried again on the next tick.
            var pushService = _pushService ?? (_pushService = TryInvokeWithNoLogging(_pushServiceMutable));
            if (pushService != null)
            {
                // Exactly one of the two keys is added per tick when the push service resolves.
                metrics.Add(pushService.IsConnected ? "PushChanges" : "PollChanges", 1);
            }

            var cloudDb = _cloudDb ?? (_cloudDb = TryInvokeWithNoLogging(_cloudDbMutable));
            if (cloudDb != null)
            {
                // A missing last-report time becomes DateTimeOffset.MinValue, so the first check
                // passes.
                var lastReported = (cloudDb.LastSessionPingReported ?? DateTimeOffset.MinValue).ToUniversalTime();
                var now = tick.ToUniversalTime();
                var elapsed = (now - lastReported).TotalSeconds;
                // With a 300-second interval and a last report at 10:00:00, a tick at 10:04:59
                // gives 299 and skips, while a tick at 10:05:00 gives 300 and reports, storing
                // that tick's time as the new baseline.
                if(elapsed >= _appSettings.SessionPingTimeInSeconds)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Session.DedupedPing, Pivots.SoftwareVersion.CurrentVersion, 1);
                    cloudDb.LastSessionPingReported = now;

                    // The stuck flag is reported only together with a deduplicated ping, not on
                    // every tick.
                    if (Helpers.Interlock.IsLocked(ref _getChangesStuckLock)) {
                        metrics.Add("GetChangesStuck", 1);
                        App.AddBusinessMetric(BusinessMetrics.GetChangesStuck);
                    }
                }
            }

            // Sent on every tick, with or without the deduplicated part.
            App.AddHealthMetric("Session", metrics);
        }

        [CanBeNull]
        public static T TryInvokeWithNoLogging<T>(Mutable<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            try
            {
                return func();
            }
            catch (DependencyResolutionException) {}
            return default(T);
        }
    }
}
