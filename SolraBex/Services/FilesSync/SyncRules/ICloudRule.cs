namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>A rule that reacts to a change of the cloud node.</summary>
    public interface ICloudRule : IOperationRule
    {
    }
}
