/*
 * Periodically reports backup progress counts and reports each backup reaching completion, feeding
 * both business and health metrics. RunLoopTask first subscribes to schedule create and delete
 * changes, attaching one completion watcher per schedule and dropping it on delete. It then loops:
 * whenever the interval since LastSentBackupMetrics has elapsed, UploadMetrics stamps that time
 * and records total and backed-up counts per media type for each scheduled backup and for the
 * one-time upload. All subscriptions share one CompositeDisposable that is disposed when the loop
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Workers
{
    [UsedImplicitly]
    public class BackupMetricsWorker : RunLoopWorker
    {
        /// <summary>
        /// Holds the one-time and scheduled backup transfer states, plus the stream of schedule
        /// create and delete changes.
        /// </summary>
        private readonly IGlobalBackupTransferState _globalBackupState;
        private readonly IBusinessMetricService _businessMetricService;
        private readonly IDriveWindowService _driveWindowService;
        /// <summary>
        /// A null TryInvoke result means no settings exist. In that case the timer waits a full
        /// interval and UploadMetrics sends nothing. LastSentBackupMetrics is read to schedule
        /// sends and written on each send.
        /// </summary>
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IClock _clock;

        public BackupMetricsWorker([NotNull] IAppSettings appSettings,
                                   [NotNull] TickTockTimer timer,
                                   [NotNull] ILogger logger,
                                   [NotNull] IGlobalBackupTransferState globalBackupState,
                                   [NotNull] IBusinessMetricService businessMetricService,
                                   [NotNull] IDriveWindowService driveWindowService,
                                   [NotNull] Mutable<ICustomerSettings> customerSettings,
                                   [NotNull] IClock clock) : base(appSettings, timer, logger)
        {
            _globalBackupState = globalBackupState;
            _businessMetricService = businessMetricService;
            _driveWindowService = driveWindowService;
            _customerSettings = customerSettings;
            _clock = clock;
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric
        {
            get => HealthMetrics.WorkerCrash.BackupMetrics;
        }

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric
        {
            get => HealthMetrics.WorkerRestartedTooManyTimes.BackupMetrics;
        }

        /// <summary>
        /// Receives errors from the completion subscriptions made in ObserveBackupComplete; the
        /// base class also calls it when the loop task faults.
        /// </summary>
        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// The base class calls this repeatedly until its token is cancelled, so returning after
        /// cancellation lets that outer loop end.
        /// </summary>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            await RunLoopTask(cancellationToken).ConfigureAwait(false);
        }

        // SETUP IT SO IF THERE ARE SUBSCRIPTIONS, THEY SHUT DOWN WHEN THIS TIMER ENDS.
        public async Task RunLoopTask(CancellationToken cancellationToken)
        {
            // Subscriptions passed through WithScope(scope) are tied to this object, and leaving
            // the using below disposes them together.
            var scope = new CompositeDisposable();
            SetupInitialSubscriptions(scope);

            using (scope)
            {
                do
                {
                    // reset the timer according to settings
                    if (TimeForNextCycle().Ticks <= 0)
                    {
                        // A non-positive wait means the interval has passed or nothing was ever
                        // sent. UploadMetrics stamps LastSentBackupMetrics, so the next
                        // TimeForNextCycle returns the full interval and the loop doesn't spin.
                        UploadMetrics(MetricFireSource.Timer);
                    }

                    try
                    {
                        // The wait is computed again after any send so that it reflects the new
                        // stamp; cancellation surfaces as TaskCanceledException.
                        await Task.Delay(TimeForNextCycle(), cancellationToken).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                        // Returning inside the using still disposes the scope, ending every backup
                        // subscription when the worker stops.
                        return;
                    }
                } while (!cancellationToken.IsCancellationRequested);
            }
        }

        /// <summary>
        /// Returns the wait until the next send, clamped to between zero and
        /// BackupMetricsTimeInSeconds. With a 3600 s interval and a last send at 10:00: at 10:20 it
        /// returns 2400 s; at 11:30 the negative gap becomes 0, triggering a send; at 09:00 the
        /// 7200 s gap is capped to 3600 s.
        /// </summary>
        private TimeSpan TimeForNextCycle()
        {
            var customerSettings = _customerSettings.TryInvoke();
            if (customerSettings == null)
            {
                // With no settings there is no stored send time, so a full interval is waited.
                return TimeSpan.FromSeconds(AppSettings.BackupMetricsTimeInSeconds);
            }

            if (customerSettings.LastSentBackupMetrics == null)
            {
                return TimeSpan.Zero;
            }

            var whenItShouldSend = customerSettings.LastSentBackupMetrics.Value + TimeSpan.FromSeconds(AppSettings.BackupMetricsTimeInSeconds);
            var timeUntilTimeToSend = whenItShouldSend - _clock.Now;
            return TimeSpan.FromSeconds(Math.Min(AppSettings.BackupMetricsTimeInSeconds, Math.Max(0, timeUntilTimeToSend.TotalSeconds)));
        }

        // Record state transitions for HealthMetrics and BusinessMetrics.
        private IDisposable SetupInitialSubscriptions(CompositeDisposable scope)
        {
            // Start observing backupTransferChanged.
            // If any new scheduledBackup gets created, subscribe to their updates as well.
            var subscriptionsPerSchedule = new Dictionary<string, IDisposable>();

            // subscriptionsPerSchedule, local to this handler, maps schedule id to its single
            // completion watcher.
            _globalBackupState
                .OnBackupStateChanged
                // State could revert to be incomplete if for some reason the DB doesn't show all done.  Until Propel has confidence in that deciding they're complete (on Device) we can't send a metric until we see them fully complete.
                .Subscribe(change =>
                {
                    var scheduleId = change.ScheduleId;
                    subscriptionsPerSchedule.TryGetValue(scheduleId, out var scheduleSubscription);

                    switch (change.ChangeType)
                    {
                        case Database.ManualUpload.ScheduleChangeType.Create:
                            IBackupTransferState backupTransferState;
                            // The one-time upload uses the fixed id "ManualUpload" instead of an
                            // entry of ScheduledBackupTransferStates; the same id labels its
                            // metrics elsewhere in this class.
                            if (scheduleId == "ManualUpload")
                            {
                                backupTransferState = _globalBackupState.OneTimeBackupTransferState;
                            }
                            else
                            {
                                // An unknown schedule id leaves the state null, which the next
                                // check skips.
                                _globalBackupState.ScheduledBackupTransferStates.TryGetValue(scheduleId, out var scheduledBackupTransferState);
                                backupTransferState = scheduledBackupTransferState;
                            }

                            // A repeated Create for a schedule already watched, or one with no
                            // transfer state, is ignored; this also keeps Add from throwing on a
                            // duplicate key.
                            if (scheduleSubscription != null || backupTransferState == null)
                            {
                                break;
                            }

                            scheduleSubscription = ObserveBackupComplete(backupTransferState, scope);

                            // try to save the subscription for this schedule
                            subscriptionsPerSchedule.Add(scheduleId, scheduleSubscription);
                            break;

                        case Database.ManualUpload.ScheduleChangeType.Delete:
                            if (scheduleSubscription == null)
                            {
                                break;
                            }

                            // CompositeDisposable.Remove also disposes the removed subscription,
                            // so the watcher stops rather than just leaving the scope.
                            scope.Remove(scheduleSubscription);
                            subscriptionsPerSchedule.Remove(scheduleId);
                            break;
                    }
                })
                .WithScope(scope);

            return Disposable.Empty;
        }

        private static readonly TimeSpan MinTimeBetweenBackupCompleteEvents = TimeSpan.FromMinutes(5);

        // We need to wait while throttling to make sure all backup states in a row are complete before sending a BackupComplete metric.
        private IDisposable ObserveBackupComplete(ITransferState backupTransferState, CompositeDisposable scope)
        {
            // skipInitial ignores State at subscribe time, so a backup already complete reports
            // only after its State changes again. Sender is the transfer state object itself.
            return backupTransferState
                .ObservableForProperty(o => o.State, beforeChange: false, skipInitial: true)
                .Select(p => p.Sender)
                .Where(IsComplete)
                .SampleFirst(MinTimeBetweenBackupCompleteEvents)
                .Subscribe(EvaluateState, UnhandledException)
                .WithScope(scope);
        }

        // further check that all states of each backup are complete.
        private void EvaluateState(ITransferState state)
        {
            // The sender is a live object whose State is read again here, so if Completed has been
            // dropped since the event, nothing is reported.
            if (!IsComplete(state))
            {
                return;
            }

            // Any state that isn't an IScheduledBackupTransferState is reported under
            // "ManualUpload".
            var backupId = "ManualUpload";
            if (state is IScheduledBackupTransferState scheduledBackupTransferState)
            {
                backupId = scheduledBackupTransferState.ScheduleId;
            }

            // The status here is always BackupComplete, because BusinessMetricAppStatus maps the
            // BackupComplete source to it.
            _businessMetricService.AddBusinessMetric(BusinessMetrics.BackupComplete, 1, pageName: backupId, status: BusinessMetricAppStatus(MetricFireSource.BackupComplete).ToString());
            App.AddHealthMetricWithPivots(HealthMetrics.BackupMetrics.BackupComplete,
                                          new Enum[] { Pivots.BackupSessionEventType.BackupComplete },
                                          1);
        }

        private void UploadMetrics(MetricFireSource source)
        {
            var customerSettings = _customerSettings.TryInvoke();
            if (customerSettings == null)
            {
                return;
            }

            Logger.Debug("Sending upload metrics");

            // The stamp is taken before recording, so the next cycle is timed from the start of
            // this send.
            customerSettings.LastSentBackupMetrics = _clock.Now;

            var backupStates = _globalBackupState.ScheduledBackupTransferStates;
            // Each scheduled backup reports its own counts, with its dictionary key as the backup
            // id.
            foreach (var keyValue in backupStates)
            {
                RecordTotalCountAutoSave(source, keyValue.Key, keyValue.Value);
                RecordBackupCountAutoSave(source, keyValue.Key, keyValue.Value);
            }

            RecordTotalCountOnDevice(source);
            RecordTotalCountManual(source);

            RecordBackupCountOnDevice(source);
            RecordBackupCountManual(source);
        }

        private void RecordTotalCountOnDevice(MetricFireSource source)
        {
        }

        private void RecordTotalCountAutoSave(MetricFireSource source, string backupId, IBackupTransferState backupTransferState)
        {
            RecordMetric(BusinessMetrics.TotalCountAutoSave,
                         HealthMetrics.BackupMetrics.TotalCountAutoSave,
                         source,
                         backupTransferState,
                         backupId,
                         s => s.TotalCount);
        }

        private void RecordTotalCountManual(MetricFireSource source)
        {
            RecordMetric(BusinessMetrics.TotalCountManual,
                         HealthMetrics.BackupMetrics.TotalCountManual,
                         source,
                         _globalBackupState.OneTimeBackupTransferState,
                         "ManualUpload",
                         s => s.TotalCount);
        }

        private void RecordBackupCountOnDevice(MetricFireSource source)
        {
        }

        private void RecordBackupCountAutoSave(MetricFireSource source, string backupId, IBackupTransferState backupTransferState)
        {
            // The backed-up count is whatever is no longer remaining: TotalCount 120 with
            // RemainingCount 20 reports 100.
            RecordMetric(BusinessMetrics.BackupCountAutoSave,
                         HealthMetrics.BackupMetrics.BackupCountAutoSave,
                         source,
                         backupTransferState,
                         backupId,
                         s => s.TotalCount - s.RemainingCount);
        }

        private void RecordBackupCountManual(MetricFireSource source)
        {
            RecordMetric(BusinessMetrics.BackupCountManual,
                         HealthMetrics.BackupMetrics.BackupCountManual,
                         source,
                         _globalBackupState.OneTimeBackupTransferState,
                         "ManualUpload",
                         s => s.TotalCount - s.RemainingCount);
        }

        /// <summary>
        /// This is the common path for all count metrics. It sends the business and health forms of
        /// one statistic, computed by statFunction for each media type.
        /// </summary>
        private void RecordMetric(BusinessMetrics businessMetric,
                                  HealthMetrics.BackupMetrics healthMetric,
                                  MetricFireSource source,
                                  IBackupTransferState state,
                                  string backupId,
                                  Func<ITransferStats, int> statFunction)
        {
            if (state == null)
            {
                return;
            }

            RecordBusinessMetric(businessMetric, source, state, backupId, statFunction);
            RecordHealthMetric(healthMetric, state, statFunction);
        }

        private void RecordBusinessMetric(BusinessMetrics metricName,
                                          MetricFireSource source,
                                          IBackupTransferState state,
                                          string backupId,
                                          Func<ITransferStats, int> statFunction)
        {
            var photoStats = state.PhotoStats;
            // Photos, videos and other files are sent as three separate metrics. Each carries the
            // media type and the backup id as page name, and its status comes from that type's own
            // stats.
            _businessMetricService.AddBusinessMetric(metricName, statFunction(photoStats), Pivots.MediaType.Photos.ToString(), pageName: backupId, status: AppStatusPivot(photoStats, source).ToString());

            var videoStats = state.VideoStats;
            _businessMetricService.AddBusinessMetric(metricName, statFunction(videoStats), Pivots.MediaType.Videos.ToString(), pageName: backupId, status: AppStatusPivot(videoStats, source).ToString());

            var otherStats = state.OtherStats;
            _businessMetricService.AddBusinessMetric(metricName, statFunction(otherStats), Pivots.MediaType.Other.ToString(), pageName: backupId, status: AppStatusPivot(otherStats, source).ToString());
        }

        /// <summary>
        /// This is a flag test, so Completed combined with other flags still counts.
        /// </summary>
        private static bool IsComplete(ITransferState state) => state.State.HasFlag(AggregatedTransferState.Completed);

        /// <summary>
        /// A media type with nothing to back up has zero remaining and so also counts as complete.
        /// </summary>
        private static bool IsComplete(ITransferStats stats) => stats.RemainingCount == 0;

        private Pivots.BackupSessionEventType AppStatusPivot(ITransferStats stats, MetricFireSource source)
        {
            // For example, on a timer send with the drive window closed, photos with 0 remaining
            // get BackupComplete while videos with 5 remaining get Background.
            return IsComplete(stats) ? Pivots.BackupSessionEventType.BackupComplete : HealthMetricAppStatus(source);
        }

        /// <summary>
        /// Uses the same values as the business metrics, with only the media type pivot. Each type
        /// with nothing remaining also adds 1 to its MediaTypeComplete counter.
        /// </summary>
        private void RecordHealthMetric(HealthMetrics.BackupMetrics metricName, IBackupTransferState state, Func<ITransferStats, int> statFunction)
        {
            var photoStats = state.PhotoStats;
            App.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Photos }, statFunction(photoStats));
            if (IsComplete(photoStats))
            {
                App.AddHealthMetric(HealthMetrics.MediaTypeComplete.PhotosComplete, 1);
            }

            var videoStats = state.VideoStats;
            App.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Videos }, statFunction(videoStats));
            if (IsComplete(videoStats))
            {
                App.AddHealthMetric(HealthMetrics.MediaTypeComplete.VideosComplete, 1);
            }

            var otherStats = state.OtherStats;
            App.AddHealthMetricWithPivots(metricName, new Enum[] { Pivots.MediaType.Other }, statFunction(otherStats));
            if (IsComplete(otherStats))
            {
                App.AddHealthMetric(HealthMetrics.MediaTypeComplete.OtherComplete, 1);
            }
        }

        private Pivots.BackupSessionEventType BusinessMetricAppStatus(MetricFireSource source)
        {
            // Timer sends are split by whether the drive window is open (Foreground) or closed
            // (Background); any other source throws.
            switch (source)
            {
                case MetricFireSource.Timer:
                    return _driveWindowService.IsOpen ? Pivots.BackupSessionEventType.Foreground : Pivots.BackupSessionEventType.Background;
                case MetricFireSource.BackupComplete:
                    return Pivots.BackupSessionEventType.BackupComplete;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source));
            }
        }

        private Pivots.BackupSessionEventType HealthMetricAppStatus(MetricFireSource source)
        {
            // Same mapping as BusinessMetricAppStatus; AppStatusPivot uses it for media types that
            // still have items remaining.
            switch (source)
            {
                case MetricFireSource.Timer:
                    return _driveWindowService.IsOpen ? Pivots.BackupSessionEventType.Foreground : Pivots.BackupSessionEventType.Background;
                case MetricFireSource.BackupComplete:
                    return Pivots.BackupSessionEventType.BackupComplete;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source));
            }
        }

        /// <summary>
        /// Timer marks periodic sends from the run loop, and BackupComplete marks completion
        /// reports; the status mappings handle only these two.
        /// </summary>
        enum MetricFireSource
        {
            Timer,
            BackupComplete
        }
    }
}
