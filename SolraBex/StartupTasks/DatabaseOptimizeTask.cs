/*
 * Schedules periodic optimization of the four app databases once startup reaches this task. The
 * task returns at once and does not wait for any optimization run.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks {
  public class DatabaseOptimizeTask : StartupTask {
    private readonly ICloudDriveDatabase _cddb;
    private readonly IFilesSyncDatabase _fsdb;
    private readonly IManualDownloadDatabase _mddb;
    private readonly IManualUploadDatabase _mudb;
    private readonly IAppSettings _appSettings;
    private readonly TickTockTimer _timer;

    public DatabaseOptimizeTask([NotNull] ICloudDriveDatabase cloudDriveDatabase, [NotNull] IFilesSyncDatabase filesSyncDatabase,
      [NotNull] IManualDownloadDatabase manualDownloadDatabase, [NotNull] IManualUploadDatabase manualUploadDatabase,
      [NotNull] IAppSettings appSettings, [NotNull] TickTockTimer timer) {
      _cddb = cloudDriveDatabase;
      _fsdb = filesSyncDatabase;
      _mddb = manualDownloadDatabase;
      _mudb = manualUploadDatabase;
      _appSettings = appSettings;
      _timer = timer;
    }

    /// <summary>
    /// Each database is cast to BaseDatabase, so an implementation of one of these interfaces that
    /// is not a BaseDatabase throws InvalidCastException on the tick. The four optimizations run
    /// one after another within a single tick.
    /// </summary>
    private void OnTick(DateTimeOffset tick) {
      ((BaseDatabase)_cddb).Optimize();
      ((BaseDatabase)_fsdb).Optimize();
      ((BaseDatabase)_mddb).Optimize();
      ((BaseDatabase)_mudb).Optimize();
    }

    protected override Task InternalRun(StartupContext args) {
      // The interval is passed as a delegate that reads the setting, not as a fixed value.
      _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.DatabaseOptimizeIntervalInSeconds), OnTick);
      return Task.FromResult(true);
    }
  }
}
