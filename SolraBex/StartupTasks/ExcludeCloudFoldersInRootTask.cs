/*
 * Startup task for sync mode. When folders were cold-booted during this startup, it waits for any
 * cold boot still in progress and then asks the selective-sync service to exclude the cloud
 * folders in the root.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync)]
    public class ExcludeCloudFoldersInRootTask : StartupTask
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFolderColdBootInfo _folderColdBootInfo;

        public ExcludeCloudFoldersInRootTask(ISelectiveSyncService selectiveSyncService, IFolderColdBootInfo folderColdBootInfo)
        {
            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncService));
            }
            if (folderColdBootInfo == null)
            {
                throw new ArgumentNullException(nameof(folderColdBootInfo));
            }
            _selectiveSyncService = selectiveSyncService;
            _folderColdBootInfo = folderColdBootInfo;
        }

        protected override async Task InternalRun(StartupContext args) {
            // Nothing to do when this startup did not cold-boot folders.
            if (!args.DidColdBootFolders) {
                return;
            }

            // Excluding is held back until cold boot ends; ConfigureAwait(false) lets the rest
            // continue on any thread.
            if (_folderColdBootInfo.IsColdBooting) {
                await _folderColdBootInfo.ColdBootingFinished.ConfigureAwait(false);
            }

            _selectiveSyncService.ExcludeCloudFoldersInRoot();
        }
    }
}
