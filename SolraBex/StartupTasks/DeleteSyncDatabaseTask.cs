/*
 * Deletes the per-customer files sync database and restarts the app when the customer was shown
 * the login window or the sync folder is missing or invalid. This happens only when sync is on in
 * the app mode or is being enabled, and the database file exists. In every other case the task
 * returns without side effects.
 */
using System.IO;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks {
  /// <summary>
  /// Runs in every app mode, so the sync check inside the method decides whether anything happens.
  /// </summary>
  [RunContext(Mode = AppMode.All)]
  public class DeleteSyncDatabaseTask : StartupTask {
    private readonly ICustomerInfo _customerInfo;
    private readonly IAppInfo _appInfo;
    private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabase;
    private readonly IAppRestart _appRestart;
    private readonly IFileSystem _fileSystem;
    private readonly ICustomerSettings _customerSettings;

    public DeleteSyncDatabaseTask([NotNull] ICustomerInfo customerInfo, [NotNull] IAppInfo appInfo, [NotNull] Mutable<IFilesSyncDatabase> filesSyncDatabase,
      [NotNull] IAppRestart appRestart, [NotNull] IFileSystem fileSystem, [NotNull] ICustomerSettings customerSettings) {
      _customerInfo = customerInfo;
      _appInfo = appInfo;
      _filesSyncDatabase = filesSyncDatabase;
      _appRestart = appRestart;
      _fileSystem = fileSystem;
      _customerSettings = customerSettings;
    }

    protected override Task InternalRun(StartupContext args) {
      var shouldDeleteFilesSyncDatabase = args.CustomerWasShownLoginWindow || !args.SyncFolderExistsAndIsValid;

      if (!shouldDeleteFilesSyncDatabase) {
        return Task.FromResult(true);
      }

      if (!_customerSettings.AppMode.HasFlag(AppMode.Sync) && !args.EnablingSync) {
        return Task.FromResult(true);
      }

      // The file name is derived from the customer, so only the current customer's sync database
      // is checked.
      var filesSyncDatabasePath = Path.Combine(_appInfo.DatabaseStoragePath, _customerInfo.GetCustomerDatabaseFileName(FilesSyncDatabase.DatabaseName));

      if (!_fileSystem.Exists(filesSyncDatabasePath)) {
        return Task.FromResult(true);
      }

      // If this yields null, the database is not deleted here, yet the app still restarts.
      var filesSyncDatabase = _filesSyncDatabase.TryInvoke<IFilesSyncDatabase>();

      if (filesSyncDatabase != null) {
        BaseDatabase.DeleteDatabase((BaseDatabase)filesSyncDatabase);
      }

      _appRestart.Restart();

      return Task.FromResult(true);
    }
  }
}
