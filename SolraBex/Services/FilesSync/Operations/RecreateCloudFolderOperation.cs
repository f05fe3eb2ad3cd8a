/*
 * Recreates a cloud folder through the inherited create-folder logic, adding one step at
 * completion: an excluded-folder record stored for the folder's local path, if any, is removed
 * before the normal completion runs.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class RecreateCloudFolderOperation : CreateCloudFolderOperation
    {
        public RecreateCloudFolderOperation(
            IFilesSyncDatabase syncDatabase,
            Serilog.ILogger logger,
            IFolderScannerService folderScanner,
            IFileScannerService fileScanner,
            IFilesSyncStorageService storageService,
            FileSystem.IFileSystem fileSystem,
            INodeService nodeService)
            : base(syncDatabase, logger, folderScanner, fileScanner, storageService, fileSystem,
                nodeService)
        {
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;
            bool result = true;
            Model.ExcludedFolderRecord folderByPath =
                FilesSyncDatabase.GetExcludedFolderByPath(FileRecord.LocalPath);
            if (folderByPath != null)
            {
                result = FilesSyncDatabase.DeleteRecord(folderByPath);
            }

            // If deleting the excluded record fails, base.Complete is never called and false is
            // returned, with operationStatus still Completed from above.
            return result && base.Complete(isResolved, out operationStatus);
        }
    }
}
