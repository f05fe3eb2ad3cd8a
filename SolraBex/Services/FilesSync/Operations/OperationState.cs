/*
 * Three plain states, not flags. Waiting is 0 and is therefore the default.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public enum OperationState
    {
        Waiting,
        Running,
        Finished
    }
}
