namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Marker for the events carried by IEventService.
    /// </summary>
    public interface ICloudDriveEvent
    {
    }
}
