/*
 * Loads every available folder from the cloud drive into the local database, paging through
 * ListNodes with a continuation token until none comes back. The task runs only when the startup
 * context says sync is being enabled. It skips the download if the app is not cold booting and a
 * folder cold boot time was already recorded. The returned task settles after the first page is
 * saved or the first request fails, while later pages keep loading in the background. When the
 * loop ends, it resets the selective sync cache and marks the cold boot info finished.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ColdBootFoldersTask : StartupTask
    {
        private readonly ICloudDriveService _service;
        private readonly ICloudDriveDatabase _db;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly IAppStatus _appStatus;
        private readonly ILogger _logger;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        private readonly SelectiveSyncService _selectiveSyncService;

        public ColdBootFoldersTask([NotNull] ICloudDriveService service,
                                   [NotNull] ICloudDriveDatabase db,
                                   [NotNull] IFilesSyncDatabase syncDb,
                                   [NotNull] IAppStatus appStatus,
                                   [NotNull] ILogger logger,
                                   [NotNull] IFolderColdBootInfo folderColdBootInfo,
                                   [NotNull] SelectiveSyncService selectiveSyncService)
        {
            _service = service;
            _db = db;
            _syncDb = syncDb;
            _appStatus = appStatus;
            _logger = logger;
            _folderColdBootInfo = folderColdBootInfo;
            _selectiveSyncService = selectiveSyncService;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The download is skipped only if both conditions hold. A cold boot reloads even when
            // a time was recorded, and a run with no recorded time always loads.
            if (_appStatus.IsColdBooting == false && _syncDb.FoldersColdBootTime.HasValue)
            {
                return Task.FromResult(true);
            }

            // The flag is set before any download starts, so it stays true even if the load then
            // fails.
            args.DidColdBootFolders = true;

            // The completion source lets the returned task finish before the paging loop does. The
            // Task.Run task itself is never awaited or returned.
            var tcs = new TaskCompletionSource<bool>();

            Task.Run(async () =>
            {
                try
                {
                    var sw = Stopwatch.StartNew();
                    _folderColdBootInfo.SetColdBootingStarted();
                    var itemsProcessed = 0;
                    string nextBatch = null;

                    while (true)
                    {
                        var response = await _service.ListNodes("kind:FOLDER AND status:AVAILABLE", nextBatch);

                        // A null or failed response ends the loop. On the first page the caller
                        // gets false. On a later page the caller already has true, so this
                        // TrySetResult does nothing. No time is stored in either case, so the skip
                        // check at the top will not hold on the next run.
                        if (response == null || response.IsSuccessStatusCode == false)
                        {
                            _logger.Warning("failed to cold boot the folders in the database because {0}", response?.Error ?? "NULL");
                            tcs.TrySetResult(false);
                            break;
                        }

                        nextBatch = response.Data.NextToken;
                        var success = _db.SaveNode(response.Data.Data);

                        // The caller is released after the first page is written. For pages of
                        // 200, 200 and 50 folders, the caller resumes after the first 200 and the
                        // log reports 450. If a page holds zero folders, the counter stays 0 and
                        // the next page signals instead; every later call is a no-op.
                        if (itemsProcessed == 0)
                        {
                            tcs.TrySetResult(true);
                        }

                        itemsProcessed += response.Data.Data.Count;

                        // A partial write failure is only logged; paging continues and the time is
                        // still recorded.
                        if (success == false)
                        {
                            _logger.Warning("failed to write some folders to the database");
                        }

                        if (string.IsNullOrWhiteSpace(nextBatch))
                        {
                            _logger.Information("cold booted {0} folders", itemsProcessed);
                            sw.Stop();
                            // Storing the elapsed time is what lets the check at the top skip
                            // later runs that are not cold boots.
                            _syncDb.FoldersColdBootTime = sw.Elapsed;

                            sw = null;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown after the first page cannot change the already completed
                    // task. TrySetException takes effect only if no page had finished.
                    _logger.Fatal(ex, "could not finish cold booting the folder");
                    tcs.TrySetException(ex);
                }
                finally
                {
                    // The finally block runs after success, failure or exception, so the cache is
                    // always reset and the finished mark is always set once the loop stops.
                    _selectiveSyncService.ResetCache();
                    _folderColdBootInfo.SetColdBootingFinished();
                }
            });

            return tcs.Task;
        }

        protected override Task<bool> InternalShouldRun([NotNull] StartupContext args)
        {
            return Task.FromResult(args.EnablingSync);
        }
    }
}
