namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>A rule that reacts to a change of the local item.</summary>
    public interface ILocalRule : IOperationRule
    {
    }
}
