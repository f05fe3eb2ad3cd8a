namespace Amazon.CloudDrive.Services.Events.CloudDriveNotifications
{
    /// <summary>
    ///     Drag-drop to root toast wrapper.
    /// </summary>
    public sealed class DragDropToastNotification : CloudDriveNotification
    {
        /// <summary>
        ///     Destination node id.
        /// </summary>
        public string DestinationNodeId { get; set; }
    }
}
