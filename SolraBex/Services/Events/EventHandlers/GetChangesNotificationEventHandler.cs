/*
 * Turns get-changes push notifications into throttled change fetches. Subscribe keeps only
 * GetChangesNotificationEvent items from the event stream, holds each one for its own ChangeWindow
 * on the time-based scheduler, then asks one shared ExecutionLockWithDedupedQueue to run its
 * action. That action requests the latest changes, then waits out a configured throttle window
 * before it finishes. Every subscription goes into one CompositeDisposable, which Unsubscribe and
 * Dispose tear down.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.PushNotifications.Events;
using Serilog;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class GetChangesNotificationEventHandler : ICloudDriveEventHandler
    {
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly IScheduler _scheduler;
        private readonly IAppStatus _appStatus;
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// Built once in the constructor, so every notification feeds the same queue.
        /// </summary>
        private readonly ExecutionLockWithDedupedQueue _throttledGetLatestChangesQueue;

        public GetChangesNotificationEventHandler(ICloudDriveChangesService service, IAppSettings appSettings, ILogger logger, ISchedulers schedulers, IAppStatus appStatus)
        {
            _scope = new CompositeDisposable();
            _appSettings = appSettings;
            _logger = logger;
            _scheduler = schedulers.TimeBasedScheduler;
            _appStatus = appStatus;
            _throttledGetLatestChangesQueue = CreateThrottledGetLatestChangesQueue(service, schedulers.TimeBasedScheduler);
        }

        public void Subscribe(IObservable<ICloudDriveEvent> events)
        {
            var getChangeEvents = events
                .OfType<GetChangesNotificationEvent>()
                .Publish();
            // Subscribed before Connect so that no event flows through the published source before
            // the delayed handler is attached.
            getChangeEvents
                .Delay(it => it.ChangeWindow, _scheduler)
                .Subscribe(_ => _throttledGetLatestChangesQueue.RequestExecute())
                .WithScope(_scope);
            getChangeEvents
                .Connect()
                .WithScope(_scope);
        }

        /// <summary>
        /// Disposing the scope ends both the delayed subscription and the Connect connection.
        /// </summary>
        public void Unsubscribe() => _scope.Dispose();

        private ExecutionLockWithDedupedQueue CreateThrottledGetLatestChangesQueue(ICloudDriveChangesService service, IScheduler scheduler)
        {
            return new ExecutionLockWithDedupedQueue(async () =>
            {
                _logger.Information("PushNotifications requesting GetLatestChanges.");
                await service.GetLatestChangesOrQueueAsync().ConfigureAwait(false);
                _logger.Information("Starting GetChangesNotificationThrottle window");
                // The action completes only after this timer fires: with a setting of 30, one run
                // lasts the fetch time plus 30 seconds. LastAsync awaits the timer's single tick.
                await Observable.Timer(TimeSpan.FromSeconds(_appSettings.CloudDriveGetChangesNotificationThrottleInSeconds), scheduler).LastAsync();
                _logger.Information("Finished GetChangesNotificationThrottle window");
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _throttledGetLatestChangesQueue?.Dispose();
            }
        }
    }
}
