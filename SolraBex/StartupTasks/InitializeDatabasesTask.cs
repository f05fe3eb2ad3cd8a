/*
 * Startup task whose constructor takes the cloud drive, files-sync, manual download and manual
 * upload databases but stores none of them, and whose run completes immediately. Resolving the
 * task through a container therefore requires all four databases to be created first.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class InitializeDatabasesTask : StartupTask
    {
        public InitializeDatabasesTask([NotNull] ICloudDriveDatabase cloudDriveDatabase,
                                       [NotNull] IFilesSyncDatabase filesSyncDatabase,
                                       [NotNull] IManualDownloadDatabase manualDownloadDatabase,
                                       [NotNull] IManualUploadDatabase manualUploadDatabase)
        {
        }

        protected override Task InternalRun(StartupContext args)
        {
            return Task.CompletedTask;
        }
    }
}
