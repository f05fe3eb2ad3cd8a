namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>What made the sync engine look at an item: where the change was seen and what kind it was.</summary>
    public class SyncEvent
    {
        public SyncEvent(EventSource eventSource, ChangeType changeType)
        {
            EventSource = eventSource;
            ChangeType = changeType;
        }

        public EventSource EventSource { get; }

        public ChangeType ChangeType { get; }

        public override string ToString() => $"{ChangeType} from {EventSource}";
    }
}
