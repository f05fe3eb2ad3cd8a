namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// An enum determining the type of record change which fired the event
    /// </summary>
    public enum RecordChangeType
    {
        /// <summary>
        /// The record was saved.
        /// </summary>
        Commit,

        Delete
    }
}
