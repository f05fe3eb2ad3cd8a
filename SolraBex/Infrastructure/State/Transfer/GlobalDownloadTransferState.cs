/*
 * Keeps the global manual-download totals current. Each refresh copies the download database's
 * global stats into the inherited Stats. It also adds its own refresh triggers to the ones the
 * base class wires: a retry-errored-downloads intent refreshes at once, while download status
 * events are filtered and throttled first. Both paths run the base Refresh on a task-pool thread.
 * It also names the worker type whose state the base picks up, and it builds its diagnostics
 * report entry.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI.Intents;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public sealed class GlobalDownloadTransferState : GlobalTransferState, IGlobalDownloadTransferState
    {
        private const string XRaySnippetName = "globalDownloadState";
        private readonly IManualDownloadDatabase _db;

        public GlobalDownloadTransferState([NotNull] IManualDownloadDatabase db,
                                           [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                           [NotNull] IObservable<ITransferEvent> transferEvents,
                                           [NotNull] TickTockTimer timer,
                                           [NotNull] IAppSettings appSettings,
                                           [NotNull] ISchedulers schedulers,
                                           [NotNull] IWorkersStateMachine workerStateMachine,
                                           [NotNull] ILogger logger)
            : base(cloudDriveEvents, transferEvents, timer, appSettings, schedulers, workerStateMachine, logger)
        {
            // The base constructor has already run InternalWireEvents before this assignment
            // executes, so that wiring code must not depend on _db.
            _db = db;
        }

        protected override void InternalRefresh()
        {
            // Runs inside the base Refresh, which then calls EvaluateState on the updated Stats.
            var stats = _db.GetGlobalStats();
            Stats.Update(stats);
        }

        protected override void InternalWireEvents([NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                                   [NotNull] IObservable<ITransferEvent> transferEvent,
                                                   [NotNull] ISchedulers schedulers,
                                                   [NotNull] CompositeDisposable scope)
        {
            cloudDriveEvents.OfType<RetryErroredDownloadsIntent>()
                            .ToUnit()
                            .Merge(transferEvent.OfType<DownloadStatusEvent>()
                                                .Where(e => e.Status >= Database.TransferStatus.Processing)
                                                .Throttle(TimeSpan.FromSeconds(2))
                                                .ToUnit())
                            .ObserveOn(schedulers.TaskpoolScheduler)
                            .Subscribe(_ => Refresh())
                            .WithScope(scope);
        }

        /// <summary>
        /// The base compares this type exactly against newly added workers, so a subclass of
        /// ManualDownloaderWorker would not be picked up.
        /// </summary>
        protected override Type TransferWorkerType => typeof(ManualDownloaderWorker);

        public override Task<IEnumerable<JObject>> CreateReportData()
        {
            // Task.FromResult returns an already completed task, and the single serialized report
            // model becomes the one element of the returned sequence.
            return Task.FromResult(JObject.FromObject(new GlobalTransferStateReportModel(XRaySnippetName, this),
                                                      XrayReporter.DefaultJsonSerializer)
                                          .FromSingle());
        }
    }
}
