/*
 * Keeps the global sync totals current, reading them from the files-sync database only while sync
 * mode is on and clearing them otherwise. Besides the base triggers, it refreshes at once on root
 * folder status events and on the retry-failed-sync-items intent. Sync status events at or beyond
 * Processing refresh only after a two-second quiet period. Every trigger runs the base Refresh on
 * a task-pool thread. It names SyncWorker as the worker type whose state the base picks up, and it
 * builds its diagnostics report entry.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.UI.Intents;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public sealed class GlobalSyncTransferState : GlobalTransferState, IGlobalSyncTransferState
    {
        private const string XRaySnippetName = "globalSyncState";
        private readonly Mutable<IFilesSyncDatabase> _db;
        private readonly IAppModeHandler _appModeHandler;

        public GlobalSyncTransferState([NotNull] Mutable<IFilesSyncDatabase> db,
                                       [NotNull] IAppModeHandler appModeHandler,
                                       [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                       [NotNull] IObservable<ITransferEvent> transferEvents,
                                       [NotNull] TickTockTimer timer,
                                       [NotNull] IAppSettings appSettings,
                                       [NotNull] ISchedulers schedulers,
                                       [NotNull] IWorkersStateMachine workersStateMachine,
                                       [NotNull] ILogger logger)
            : base(cloudDriveEvents, transferEvents, timer, appSettings, schedulers, workersStateMachine, logger)
        {
            // These assignments run after the base constructor has already wired events through
            // InternalWireEvents, so that wiring must not rely on these fields.
            _db = db;
            _appModeHandler = appModeHandler;
        }

        protected override void InternalRefresh()
        {
            // With sync mode off the database is not consulted at all, and a null from TryInvoke
            // is handled the same way.
            var dbInScope = _appModeHandler.IsSyncModeOn ? _db.TryInvoke() : null;
            if (dbInScope == null)
            {
                // The base Refresh still calls EvaluateState afterwards, so State,
                // PercentageCompleted and StatsSummary are recomputed from the cleared stats.
                Clear();
                return;
            }

            var stats = dbInScope.GetGlobalStats();
            Stats.Update(stats);
        }

        protected override void InternalWireEvents([NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                                   [NotNull] IObservable<ITransferEvent> transferEvent,
                                                   [NotNull] ISchedulers schedulers,
                                                   [NotNull] CompositeDisposable scope)
        {
            cloudDriveEvents.OfType<RootFolderStatusEvent>()
                            .ToUnit()
                            .Merge(cloudDriveEvents.OfType<RetryFailedSyncItemsIntent>().ToUnit())
                            .Merge(transferEvent.OfType<SyncStatusEvent>()
                                                .Where(e => e.Status >= SyncStatus.Processing)
                                                .Throttle(TimeSpan.FromSeconds(2))
                                                .ToUnit())
                            .ObserveOn(schedulers.TaskpoolScheduler)
                            .Subscribe(_ => Refresh())
                            .WithScope(scope);
        }

        /// <summary>
        /// The base matches this by exact type, not by inheritance, when it looks for the worker
        /// state.
        /// </summary>
        protected override Type TransferWorkerType => typeof(SyncWorker);

        public override Task<IEnumerable<JObject>> CreateReportData()
        {
            return Task.FromResult(JObject.FromObject(new GlobalTransferStateReportModel(XRaySnippetName, this),
                                                      XrayReporter.DefaultJsonSerializer)
                                          .FromSingle());
        }
    }
}
