/*
 * Runs the application's startup steps in a fixed order on a background task. Each step type in
 * the list is resolved from the service locator and asked, with the shared context, whether it
 * should run. If so, it is awaited before the next step is resolved, and progress is published
 * after every step. When a whole pass succeeds, the manager records that startup has run and keeps
 * the context, which RunAgain later reuses with a new worker-clearing predicate.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using static Amazon.CloudDrive.StartupTasks.BootPerformanceTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.OnboardingWindow;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks {
    public static class StartupTaskManager {
        #region Fields
        /// <summary>
        /// Order is execution order: entries run strictly one after another, so an entry may depend
        /// on the effects of those before it. Every type must be registered with the locator, or
        /// the pass stops at it.
        /// </summary>
        private static readonly Type[] Tasks = {
            // Before Init.
            typeof(StartBootStopwatchTask),
            typeof(ClearWorkersTask),

            typeof(NetworkAvailabilityTask),
            typeof(SessionPingTask),
            typeof(CrashUploaderTask),
            typeof(WorkerTask<AppUpdaterWorker>),
            typeof(WorkerTask<AppKillSwitchWorker>),
            typeof(WorkerTask<AppSettingsWorker>),
            typeof(WorkerTask<Services.Settings.FeedbackCampaignSettingsWorker>),
            typeof(KillAppIfOsUnsupportedTask),

            typeof(ServiceAvailabilityTask),
            typeof(WarmUpTask<IWindowManager>),
            typeof(AppIconTask.StartAppIcon),
            typeof(LoginTask),
            typeof(LaunchStartupWindowTask),
            typeof(WorkerTask<AccessTokenWorker>),
            typeof(CustomerAutofacRegistrationTask),
            typeof(CustomerEndpointsReachabilityTestTask),
            typeof(WorkerTask<Workers.LogoutUnsupportedMarketplacesWorker>),
            typeof(CustomerDeviceRegistrationTask),
            typeof(EnsureSyncFolderIsValidTask),
            typeof(DeleteSyncDatabaseTask),
            typeof(InitializeDatabasesTask),
            typeof(IsColdBootTask),

            typeof(ColdBootFoldersTask),
            typeof(EnsureRootNodeIsInCloudAndSyncDatabasesTask),
            typeof(ForceColdBootCheckStartupTask),
            typeof(ExcludeCloudFoldersInRootTask),

            typeof(StartAppStateMachineTask),
            typeof(WorkerTask<Services.Events.EventHandlerWorker>),

            typeof(EnableBackupModeTask),

            typeof(StartOnboardingStopwatchTask),
            typeof(WorkflowManagerTask<OnboardingWorkflowManager>),
            typeof(StopOnboardingStopwatchTask),

            typeof(WorkerTask<Diagnostics.CrashReporterWorker>),

            typeof(WorkerWarmupTask<Services.FilesSync.SyncWorker>),

            typeof(WorkerTask<Services.CloudDrive.Workers.CloudDriveGetChangesWorker>),
            typeof(WorkerTask<Services.PushNotifications.PushNotificationWorker>),

            typeof(WorkerTask<Services.FilesSync.FileScannerService>),

            typeof(WorkerTask<Services.ManualDownload.ManualDownloaderWorker>),
            typeof(WorkerTask<Services.ManualUpload.BackupUploaderWorker>),
            typeof(WorkerTask<Services.Schedules.BackupWatcherWorker>),
            typeof(WorkerTask<Services.Schedules.BackupScannerWorker>),
            typeof(WorkerTask<Services.Diagnostics.AppPerformanceService>),

            typeof(WorkerTask<Services.Photos.DelighterWorker>),
            typeof(WorkerTask<Services.Photos.ThumbnailWorker>),
            typeof(WorkerTask<Workers.BackupMetricsWorker>),
            typeof(WorkerTask<Services.MultipartUpload.CheckProgressWorker>),

            typeof(ReupdateBackupsTask),
            typeof(BackfillNodeCoversTask),
            typeof(BackfillHiddenNodesTask),

            typeof(AppIconTask.StartShowingFullMenu),
            typeof(WorkerTask<Services.CloudDrive.Workers.CloudDriveAccountRefreshWorker>),
            typeof(InstallAutoplayTask),
            typeof(UploadArgStartupTask),
            typeof(DatabaseOptimizeTask),
            typeof(ShowFtueStartupTask),
            typeof(ShowSyncFolderStartupTask),
            typeof(ShowDriveWindowStartupTask),
            typeof(ShowReleaseNotesWindowTask),
            typeof(StartupCompleteTask)
        };
        /// <summary>
        /// Never completed here, so subscribers keep receiving values across repeated passes.
        /// </summary>
        private static Subject<double> _progressChanged = new Subject<double>();
        /// <summary>
        /// Set only by a pass that finishes without an exception; ClearWorkersTask reads it to
        /// decide whether to run.
        /// </summary>
        public static bool HasRun { get; private set; } //Indicates if startup has ever run during the lifetime of the application.
        /// <summary>
        /// Holds the context of the last successful pass, and stays null until one completes.
        /// </summary>
        public static StartupContext Context { get; private set; }
        #endregion

        #region Properties
        public static IObservable<double> ProgressChanged => _progressChanged;
        #endregion

        #region Public Methods
        public static Task Run([NotNull] StartupContext args) {
            if( args == null ) { throw new ArgumentNullException(nameof(args)); }

            var totalTasks = Tasks.Length;
            var sw = Stopwatch.StartNew();

            // The returned task is the continuation, so it completes normally even when a step
            // throws, unless the continuation itself throws; the exception goes to
            // App.UnhandledException instead.
            return Task.Run(async () => {
                    for( var taskCount = 0; taskCount < totalTasks; taskCount++ ) {
                        var type = Tasks[taskCount];
                        App.Logger.Information("running {0}", type);

                        var task = (IStartupTask)Locator.Current.GetService(type);
                        // An unregistered type ends the pass here: later steps never run, and
                        // HasRun stays as it was.
                        if(task == null) {
                            var message = $"The type {type.Name} was not hooked up in AutoFac.";
                            App.Logger.Fatal(message);
                            throw new NotImplementedException(message);
                        }

                        if( await task.ShouldRun(args).ConfigureAwait(false) ) {
                            await task.Run(args).ConfigureAwait(false);
                        }
                        // Reported after each step as index over total, so with 50 steps the
                        // values run 0, 0.02 … 0.98, and 1.0 is never sent.
                        _progressChanged.OnNext(taskCount / (double)totalTasks);
                        task = null;
                    }
                })
                .ContinueWith(t => {
                    if(t.Exception != null) {
                        App.UnhandledException(t.Exception);
                    } else {
                        HasRun = true;
                        Context = args;
                    }
                    // Recorded whether the pass succeeded or failed, and measured from the call to
                    // Run.
                    App.AddHealthMetric(HealthMetrics.Performance.StartupTaskManagerTime, sw.ElapsedMilliseconds);
                });
        }

        public static Task RunAgain([CanBeNull] Func<Workers.IWorker, bool> clearWorkersPredicate = null) {
            // If Context is still null, nothing runs and an already-completed task is returned.
            Assume.IsNotNull(Context, nameof(Context), "RunAgain() was called before Run() completed.");
            if(Context == null) {
                return Task.FromResult(false);
            }
            // Stored on the shared context so that ClearWorkersTask can read it. A null predicate
            // is passed through unchanged and stays set for any later Run with this context.
            Context.ClearWorkersPredicate = clearWorkersPredicate;
            return Run(Context);
        }
        #endregion
    }
}
